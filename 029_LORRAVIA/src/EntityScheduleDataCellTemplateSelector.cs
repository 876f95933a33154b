/*
 * Picks the DevExpress grid cell template from the state of the entity stage that the cell holds.
 * Inactive stages get the inactive look, and active ones get a look that matches where the stage
 * sits within a contiguous run. Anything that is not grid cell data wrapping such a stage goes to
 * the base selector.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    class EntityScheduleDataCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The five templates are assigned from outside; any template left unset is returned as
        /// null for its case.
        /// </summary>
        public DataTemplate EntityStageInactiveCellTemplate { get; set; }
        public DataTemplate EntityStageDefaultCellTemplate { get; set; }
        public DataTemplate EntityStageStartCellTemplate { get; set; }
        public DataTemplate EntityStageEndCellTemplate { get; set; }
        public DataTemplate EntityStageStartAndEndCellTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is GridCellData cellData)
            {
                if (cellData.Value is EntityStageViewModel entityStage)
                {
                    // Activity is checked before contiguity, so an inactive stage always uses the
                    // inactive template, whatever its contiguity location.
                    if (!entityStage.IsActive)
                    {
                        return EntityStageInactiveCellTemplate;
                    }

                    // Each contiguity location maps to its own template; a stage that both starts
                    // and ends a run has a dedicated StartAndEnd case.
                    switch (entityStage.AppliedPropertyContiguityLocation)
                    {
                        case EntityStageViewModelContiguityLocation.Default:
                            {
                                return EntityStageDefaultCellTemplate;
                            }
                        case EntityStageViewModelContiguityLocation.Start:
                            {
                                return EntityStageStartCellTemplate;
                            }
                        case EntityStageViewModelContiguityLocation.End:
                            {
                                return EntityStageEndCellTemplate;
                            }
                        case EntityStageViewModelContiguityLocation.StartAndEnd:
                            {
                                return EntityStageStartAndEndCellTemplate;
                            }
                        // Any contiguity value not listed above reuses the inactive template
                        // rather than the default one.
                        default:
                            {
                                return EntityStageInactiveCellTemplate;
                            }
                    }
                }
                else
                {
                    return base.SelectTemplate(item, container);
                }
            }
            else
            {
                return base.SelectTemplate(item, container);
            }
        }
    }
}
