/*
 * An undoable action that drops the per-stage factor entries for stages removed from a stage
 * collection, based on the collection-change event. The first Do records, for each old item of a
 * change other than Move or Reset, the factor the container holds, if the project still contains
 * that stage. Every Do then removes the recorded entries, and Undo adds them back. Because the
 * record is made only once, a redo removes exactly the same stages.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORRAVIA
{
    public class UpdateStageFactorsForStageCollectionChangeAction<StageableValueType> : UndoableAction where StageableValueType : StageableValues
    {
        IStageFactorContainer<StageableValueType> _propData;
        private NotifyCollectionChangedEventArgs _changeArgs;

        //for "undos"
        private Dictionary<Stage, StageableValueType> _removedFactors;

        public UpdateStageFactorsForStageCollectionChangeAction(IStageFactorContainer<StageableValueType> propData, NotifyCollectionChangedEventArgs args) : base("Update Stage Factors")
        {
            _propData = propData;
            _changeArgs = args;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            if (_removedFactors == null)
            {
                //this is the first time we've been called, save data
                _removedFactors = new Dictionary<Stage, StageableValueType>();
                    
                // A Move only reorders stages, and a Reset gives no per-item OldItems, so neither
                // records anything.
                if (_changeArgs.Action != NotifyCollectionChangedAction.Move && _changeArgs.Action != NotifyCollectionChangedAction.Reset)
                {
                    if (_changeArgs.OldItems != null)
                    {
                        IEnumerable<Stage> removed = _changeArgs.OldItems.Cast<Stage>().ToList();
                        foreach (Stage rs in removed)
                        {
                            // Only stages that the factor container reports for the project are
                            // recorded and later removed.
                            if (_propData.StageFactors.ProjectContainsStage(rs))
                            {
                                _removedFactors.Add(rs, _propData.StageFactors[rs]);
                            }                            
                        }
                    }
                }
            }

            foreach (var factor in _removedFactors)
            {
                _propData.StageFactors.Remove(factor.Key);
            }

            return true;
        }
        /// <summary>
        /// Must follow Do, which creates the record; before that _removedFactors is null.
        /// </summary>
        public override bool Undo()
        {
            foreach (var factor in _removedFactors)
            {
                _propData.StageFactors.Add(factor.Key, factor.Value);
            }
            return true;
        }
    }
}
