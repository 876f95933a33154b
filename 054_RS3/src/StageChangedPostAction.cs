/*
 * This is the base for actions that adjust data after a stage change. It marks results but not the
 * mesh as affected, and Undo is sealed as a no-op, so subclasses do their work only in Do.
 */
using LORRAVIA;

namespace RS3
{
    public abstract class StageChangedPostAction : UndoableAction
    {
        protected StageChangedPostAction() : base("Adjust Stages Post-Action")
        {
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            return true;
        }

        public sealed override bool Undo()
        {
            return true;
        }
    }
}
