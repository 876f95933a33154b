using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Several actions done and undone as one step. They are held as the pre-actions of this
    /// action, which the undo manager does in order before it and undoes backwards after it; this
    /// action itself does nothing more.
    /// </summary>
    public class MultipleUndoableActions : UndoableAction
    {
        public MultipleUndoableActions(string name) : base(name)
        {
        }

        public MultipleUndoableActions(string name, IEnumerable<UndoableAction> actions) : base(name)
        {
            if (actions != null)
            {
                PreActions.AddRange(actions);
            }
        }

        public override bool Do()
        {
            return true;
        }

        public override bool Undo()
        {
            return true;
        }
    }
}
