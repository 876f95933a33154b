/*
 * Holds per-project settings that persist: the export block model, the last entity level and
 * export file extension, and the last histogram, cumulative and scatter plot evaluation contexts,
 * which start as null.
 */
using LORRAVIA;

namespace GarveNix
{
    public class PersistentGarveNixProjectData : PersistentProjectData
    {
        public ExportBlocksModel exportBlockModel { get; set; } = new ExportBlocksModel();
        public EntityLevel lastEntityLevel { get; set; } = EntityLevel.ENTITY;
        public string lastExportFileExtension { get; set; } = "rsgeomobj";
        public GarveNixHistogramEvaluationContext last_histogram_data { get; set; }
        public GarveNixCumulativeEvaluationContext last_cumulative_data { get; set; }
        public GarveNixScatterPlotEvaluationContext last_scatter_data { get; set; }

        public PersistentGarveNixProjectData()
        {
            last_histogram_data = null;
            last_cumulative_data = null;
            last_scatter_data = null;
        }
    }
}
