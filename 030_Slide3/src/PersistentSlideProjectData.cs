using System.Collections.Generic;
using LORRAVIA;
namespace Slide3
{
    /// <summary>
    /// Contains all project data information that is required to persist after the project has been closed
    /// </summary>
    public class PersistentSlideProjectData : PersistentProjectData
    {
        /// <summary>
        /// Every saved chart context starts null, meaning that dialog has not been opened in this
        /// project yet.
        /// </summary>
        public PersistentSlideProjectData()
        {
            last_histogram_data = null;
            last_cumulative_data = null;
            last_scatter_data = null;
            last_sensitivity_data = null;
            last_lambda_fs_data = null;
        }

        /// <summary>
        /// Data to be passed back into the histogram dialog
        /// </summary>
        public SlideHistogramEvaluationContext last_histogram_data { get; set; }
        /// <summary>
        /// Data to be passed back into the cumulative curve
        /// </summary>
        public SlideCumulativeEvaluationContext last_cumulative_data { get; set; }
        /// <summary>
        /// Data to be passed back into the scatter plot
        /// </summary>
        public SlideScatterPlotEvaluationContext last_scatter_data { get; set; }
        /// <summary>
        /// Data to be passed back into the sensitivity
        /// </summary>
        public List<SlideSensitivityEvaluationContext> last_sensitivity_data { get; set; }
        /// <summary>
        /// Data to be passed back into the LambdaFS functions
        /// </summary>
        public LambdaFSEvaluationContext last_lambda_fs_data { get; set; }
    }
}
