
/*
 * Places a load node by clicking. The constructor makes the node's own application definition the
 * one the base handler edits, and shows the node as temporary geometry, so the preview and the
 * construction share the same objects. On completion a clone of the node is added to the project
 * through the action manager. If the action is refused, its rule errors are shown.
 */
namespace LORRAVIA
{
    public abstract class DrawLoadEventHandler : DrawBoundaryApplicationEventHandler
    {
        protected LoadNode _newNode;

        public DrawLoadEventHandler(LoadNode newNode, CAD2DProject project, CAD2DViewContext context)
            : base(project, context)
        {
            _newNode = newNode;
            _applicationDefinition = _newNode.ApplicationDefinition;

            // The node itself is added, not a copy, so construction changes made through
            // _applicationDefinition appear in the preview.
            project.TemporaryGeometry.AddTemporaryNode(_newNode, true);
        }

        public override void Cleanup()
        {
            base.Cleanup();
            project.TemporaryGeometry.ClearTemporaryGeometry(false);
        }

        protected override bool PerformEventCompletionActions()
        {
            // A clone is committed, so the node added to the project is a separate object from the
            // preview node that Cleanup clears.
            CAD2DAddNodeAction action = new CAD2DAddNodeAction(project as ICAD2DStagedProject, (LoadNode)_newNode.Clone(), project.Database);

            bool success = project.ActionManager.Do(action);

            if (!success)
            {
                ShowErrorMessages(action.RuleErrorMessages);
            }

            return success;
        }
    }

    public class DrawLineLoadEventHandler: DrawLoadEventHandler
    {
        //point load
        protected override bool isPointApplication { get { return true; } }
        public DrawLineLoadEventHandler(LoadNode newNode, CAD2DProject project, CAD2DViewContext context)
            :base(newNode, project, context)
        {

        }
    }
    public class DrawDistributedLoadEventHandler : DrawLoadEventHandler
    {
        protected override bool isPointApplication { get { return false; } }
        public DrawDistributedLoadEventHandler(LoadNode newNode, CAD2DProject project, CAD2DViewContext context)
            : base(newNode, project, context)
        {

        }
    }
}
