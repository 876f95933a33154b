/*
 * Undo step built on mementos: the caller passes the state captured before a change, and the first
 * Do records the state after it.
 */
using Serilog;

namespace LORRAVIA
{
    public class UndoableMementoAction<T> : UndoableAction where T : IMementoOriginator
    {
        private IMemento _oldState;
        private IMemento _newState;
        private readonly T refToModify;
        private bool firstRun = true;
        public UndoableMementoAction(T toPerformOn, IMemento oldState, string actionName)
            : base (actionName)
        {
            refToModify = toPerformOn;
            _oldState = oldState;
        }

        /// <summary>
        /// The first call assumes the change is already applied and only captures it; later calls,
        /// i.e. redo, restore that captured state.
        /// </summary>
        public override bool Do()
        {
            if( firstRun)
            {
                _newState = refToModify.GetMemento();
                firstRun = false;
            }
            else
            {
                refToModify.RestoreFromMemento( _newState);
            }

            return true;
        }

        public override bool Undo()
        {
            refToModify.RestoreFromMemento(_oldState);
            return true;
        }
    }
}
