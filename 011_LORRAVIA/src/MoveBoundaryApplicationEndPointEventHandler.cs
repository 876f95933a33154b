/*
 * Lets the user move one end of an existing boundary application. The handler edits the node's
 * live definition for the preview, keeping a clone taken in the constructor as a backup. A single
 * left release finishes construction. PerformEventCompletionActions then clones the edited
 * definition, restores the backup and applies the clone through
 * MoveBoundaryApplicationEndPointAction, so the change goes through the action manager. Cancelling
 * puts the backup back directly.
 */
using System.Linq;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// Do swaps in the new definition. Name joins the caller's base text and the node name, so
    /// "Move end" and "Load 1" give "Move end for Load 1".
    /// </summary>
    public class MoveBoundaryApplicationEndPointAction : CAD2DDatabaseAction
    {

        private BoundaryApplication _newApplicationDefinition;
        private BoundaryApplicationNode _nodeToEdit;
        private string _name;

        public override string Name
        {
            get { return _name; }
        }

        public MoveBoundaryApplicationEndPointAction(string actionNameBase, BoundaryApplicationNode nodeToEdit, BoundaryApplication newApplicationDefinition, ICAD2DStagedProject stagedProject)
            :base(stagedProject)
        {
            _name = actionNameBase + " for " + nodeToEdit.Name;
            _nodeToEdit = nodeToEdit;
            _newApplicationDefinition = newApplicationDefinition;
        }

        public override bool Do()
        {
            _nodeToEdit.SetNewApplicationDefinition(_newApplicationDefinition);
            return true;
        }
    }

    public class MoveBoundaryApplicationEndPointsEventHandler : MouseEventHandler
    {
        private string _actionNameBase;

        public override string OperationString
        {
            get { return "MovingBoundaryApplicationEndPoint"; }
        }

        public override bool EventAllowsSelection
        {
            get { return false; }
        }

        private bool _movingFirstPoint;
        private BoundaryApplicationNode _nodeToEdit;
        /// <summary>
        /// Clone taken before any editing. It resets the node on cancel and just before the action
        /// runs.
        /// </summary>
        private BoundaryApplication _boundaryApplicationBackup;

        public MoveBoundaryApplicationEndPointsEventHandler(CAD2DProject project, CAD2DViewContext viewContext, BoundaryApplicationNode nodeToEdit, bool movingFirstPoint, string actionNameBase)
            : base(project, viewContext)
        {
            _nodeToEdit = nodeToEdit;
            _boundaryApplicationBackup = (BoundaryApplication)_nodeToEdit.ApplicationDefinition.Clone();
            _movingFirstPoint = movingFirstPoint;
            _actionNameBase = actionNameBase;
        }

        public override void StartActions()
        {
            // Edit mode is begun before the base start-up, so mouse moves act on a definition that
            // is already being edited.
            _nodeToEdit.ApplicationDefinition.BeginApplicationEdit(_movingFirstPoint);
            base.StartActions();
        }
        public override bool CanComplete()
        {
            // One left release ends the move.
            return events.Count == 1;
        }
        protected override bool IsComplete()
        {
            return CanComplete();
        }
        protected override bool IsValidAction(UIEventAction action)
        {
            MouseClickAction mouseAction = action as MouseClickAction;
            return
                ((mouseAction != null) &&
                 mouseAction.mb == MouseButton.Left &&
                 mouseAction.mb_state == MouseButtonState.Released);
        }
        public override bool ProcessEvent(UIEventAction action)
        {
            MouseClickAction clickAction;
            if
            (((clickAction = (action as MouseClickAction)) != null) &&
                clickAction.mb == MouseButton.Left &&
                clickAction.mb_state == MouseButtonState.Released)
            {
                
                // A point application's only point is its first point. Any other type has its
                // second point set here.
                if (_nodeToEdit.ApplicationDefinition is PointBoundaryApplication)
                {
                    _nodeToEdit.ApplicationDefinition.BoundaryConstruction.SetFirstPointPermanent(new LORRAVIA2DPoint(clickAction.mouse_pt));
                }
                else
                {
                    _nodeToEdit.ApplicationDefinition.BoundaryConstruction.SetSecondPoint(new LORRAVIA2DPoint(clickAction.mouse_pt));
                }
                _nodeToEdit.ApplicationDefinition.FinishApplicationConstruction();
                return true;
            }
            return false;
        }
        public override void HandleMouseMove(System.Windows.Point pt)
        {
            base.HandleMouseMove(pt);
            // Preview only happens before the click. After the release is recorded, mouse moves no
            // longer change the edited point.
            if (!events.Any())
            {
                if (_nodeToEdit.ApplicationDefinition is PointBoundaryApplication)
                {
                    _nodeToEdit.ApplicationDefinition.BoundaryConstruction.SetFirstPointTemp(new LORRAVIA2DPoint(pt));
                    return;
                }
                _nodeToEdit.ApplicationDefinition.BoundaryConstruction.SetSecondPoint(new LORRAVIA2DPoint(pt));
            }
        }
        /// <summary>
        /// Base cancellation runs first. The node's definition is then replaced with the untouched
        /// clone, which drops any preview changes.
        /// </summary>
        public override void CancelOperation()
        {
            base.CancelOperation();
            _nodeToEdit.SetNewApplicationDefinition(_boundaryApplicationBackup);
        }
        public override void Cleanup()
        {
            base.Cleanup();
        }
        protected override bool PerformEventCompletionActions()
        {
            BoundaryApplication newApplicationDefinition = (BoundaryApplication)_nodeToEdit.ApplicationDefinition.Clone();
            // Restoring the backup first means the edited state reaches the node only through the
            // action's Do.
            _nodeToEdit.SetNewApplicationDefinition(_boundaryApplicationBackup);

            MoveBoundaryApplicationEndPointAction action = new MoveBoundaryApplicationEndPointAction(_actionNameBase, _nodeToEdit, newApplicationDefinition, this.cadStagedProject);

            if (project.ActionManager.Do(action))
            {
                return true;
            }
            // Rule errors from the refused action are shown, and the event does not complete.
            ShowErrorMessages(action.RuleErrorMessages);
            return false;
        }
    }
}
