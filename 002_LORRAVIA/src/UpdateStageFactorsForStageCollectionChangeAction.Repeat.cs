using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// @brief this action is in charge of updating the stage factors container when the collection of stages is changed.
    /// <para> this action currently handles adding a new elements (should be nothing in most cases) or deleting existing items.</para>
    /// <para> In the case of deleting as stage, this action stores off the element that is removed so that it can be replaced in
    /// the proper spot in the undo. If the stage is delete in the middle of the collection, this avoids reshuffling the indexes.
    ///</para>
    /// 
    /// <typeparam name="StageableValueType"> The specified data type of the stage factor container </typeparam>
    public class UpdateStageFactorsForStageCollectionChangeAction<StageableValueType> : UndoableAction where StageableValueType : StageableValues
    {
        /// <summary>
        /// The property data holding the stage factors
        /// </summary>
        private IStageFactorContainer<StageableValueType> _propData;

        /// <summary>
        /// The delta of the change since we do both add and remove
        /// </summary>
        private System.Collections.Specialized.NotifyCollectionChangedEventArgs _changeArgs;

        /// <summary>
        /// Stage factor items that are to be removed.
        /// </summary>
        private Dictionary<Stage, StageableValueType> _removedFactors;
        
        /// <summary>
        /// Create the action to update the factors.
        /// </summary>
        /// <param name="propData">The data that holds the factors.</param>
        /// <param name="args">the args which contain what collection changed.</param>
        public UpdateStageFactorsForStageCollectionChangeAction(IStageFactorContainer<StageableValueType> propData, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
            : base("Update Stage Factors")
        {
            _propData = propData;
            _changeArgs = args;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Remove the factors of the stages that were deleted.
        /// </summary>
        /// <returns>true since no idea why it would fail</returns>
        public override bool Do()
        {
            // Removed factors are captured only on the first Do, so a redo after undo removes the
            // same stages with the same saved values.
            if (_removedFactors == null)
            {
                _removedFactors = new Dictionary<Stage, StageableValueType>();
                // Move and Reset are skipped: Move keeps the same stages, and Reset supplies no
                // OldItems. A Replace removes the old stages' factors.
                if (_changeArgs.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move &&
                    _changeArgs.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Reset &&
                    _changeArgs.OldItems != null)
                {
                    // Stages with no factor entry are skipped, so undo only restores entries that
                    // really existed.
                    foreach (Stage item in _changeArgs.OldItems.Cast<Stage>().ToList())
                    {
                        if (_propData.StageFactors.ContainsKey(item))
                        {
                            _removedFactors.Add(item, _propData.StageFactors[item]);
                        }
                    }
                }
            }

                foreach (KeyValuePair<Stage, StageableValueType> pair in _removedFactors)
                {
                _propData.StageFactors.Remove(pair.Key);
            }

            return true;
        }

        /// <summary>
        /// Update the factors in case things were deleted so it puts them back.
        /// </summary>
        /// <returns>true since no idea why it would fail</returns>
        public override bool Undo()
        {
            // add them back.
            foreach(KeyValuePair<Stage, StageableValueType> pair in _removedFactors)
            {
                // Add throws if a key was already put back, so Undo must not run twice without a
                // Do between.
                _propData.StageFactors.Add(pair.Key, pair.Value);
            }
                return true;
        }
    }
}
