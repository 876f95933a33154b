/*
 * Keeps a seismic loading's per-stage factors in step with the project's stages. Both constructors
 * register GeneratePreActionForStageCollectionChange with the project's preview generator. Before
 * a stage collection change, it is asked for an undoable action that updates the stage factors,
 * and it supplies none while the loading is dormant. The explicit interface property hands the
 * factor dictionary to that generic action.
 */
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Examine3
{
	public class Examine3SeismicLoading : LORRAVIA.SeismicLoading, LORRAVIA.IStageFactorContainer<LORRAVIA.SeismicLoadingStageFactors>
	{
		public Examine3SeismicLoading(LORRAVIA.IStagedProject project)
			: base(project)
		{
			StagedProject.PreviewStageCollectionChangeActionGenerator += new LORRAVIA.ListChangedEventActionGenerator(GeneratePreActionForStageCollectionChange);
		}

		public Examine3SeismicLoading(LORRAVIA.SeismicLoading other)
			: base(other)
		{
			StagedProject.PreviewStageCollectionChangeActionGenerator += new LORRAVIA.ListChangedEventActionGenerator(GeneratePreActionForStageCollectionChange);
		}

		public override void OnPreviewStagesChange(System.Object sender, NotifyCollectionChangedEventArgs args)
		{
			//no longer used
		}

		public LORRAVIA.UndoableAction GeneratePreActionForStageCollectionChange(System.Object sender, NotifyCollectionChangedEventArgs args)
		{
			LORRAVIA.UndoableAction action = null;
			if (!IsDormant)  // if we are dormant, no stages, so nothing to do
				action = new LORRAVIA.UpdateStageFactorsForStageCollectionChangeAction<LORRAVIA.SeismicLoadingStageFactors>(this, args);
			return action;
		}

		/// <summary>
		/// Forwards to this.StageFactors, so the update action created above reaches the factors
		/// through the interface.
		/// </summary>
		LORRAVIA.StageFactors.StageDictionary<LORRAVIA.SeismicLoadingStageFactors> LORRAVIA.IStageFactorContainer<LORRAVIA.SeismicLoadingStageFactors>.StageFactors {
			get
			{
				return this.StageFactors;
			}
		}
	}
}
