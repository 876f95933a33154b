/*
 * Seismic loading for a staged project that keeps its per-stage factors in step when the project's
 * stage collection changes. Both constructors subscribe to the project's preview event for stage
 * collection changes, so each change can yield an undoable action, created before the change is
 * applied, that updates the seismic stage factors; while dormant, no action is produced. The stage
 * factor container interface is met by exposing the base class's StageFactors.
 */
using System.Collections.Specialized;
using LORRAVIA;
using LORRAVIA.StageFactors;
using RS3;

namespace RS3
{
    public class RS3SeismicLoading : SeismicLoading, IStageFactorContainer<SeismicLoadingStageFactors>
    {
        public RS3SeismicLoading(IStagedProject project) : base(project) 
        {
            StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
        }
        public RS3SeismicLoading(SeismicLoading other) : base(other) 
        {
            StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
        }

        /// <summary>
        /// Does nothing; stage collection changes are handled by the action returned from
        /// GeneratePreActionForStageCollectionChange.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {

        }

        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            UndoableAction preAction = null;
            if (!IsDormant)
            {
                preAction = new UpdateStageFactorsForStageCollectionChangeAction<SeismicLoadingStageFactors>(this, args);
            }
            return preAction;
        }

        #region IStageFactorsContainer<SeismicLoadingStageFactors> overrides

        StageDictionary<SeismicLoadingStageFactors> IStageFactorContainer<SeismicLoadingStageFactors>.StageFactors { get { return StageFactors; } }

        #endregion
    }
}
