/*
 * This is the base for actions that snapshot data before a stage change. Do is sealed as a no-op,
 * so subclasses work only in Undo, and results but not the mesh are marked affected.
 */
using LORRAVIA;

namespace RS3
{
    public abstract class StageChangedPreAction : UndoableAction
    {

        protected StageChangedPreAction() : base("Revert Stages Pre-Action")
        {
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public sealed override bool Do()
        {
            return true;
        }

        public override bool Undo()
        {
            return true;
        }
    }
}
