/*
 * Shows a rubber-band rectangle between a fixed start point and the moving cursor, then
 * box-selects the area it covers once the left mouse button is released. StartActions must run
 * before HandleMouseMove, because each move updates the window entity that StartActions creates;
 * Cleanup removes that entity from the viewport again.
 */
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    public class DragSelectionEventHandler : MouseEventHandler
    {
        private Point _startingPoint;
        private Point _endingPoint;
        /// <summary>
        /// Viewport entity that draws the rectangle; it is created in StartActions and removed in
        /// Cleanup.
        /// </summary>
        private DragSelectionWindowEntity _selectionWindow;

        public DragSelectionEventHandler(CAD2DViewContext viewContext, Point startingPoint, Point endingPoint) : base(viewContext)
        {
            _startingPoint = startingPoint;
            _endingPoint = endingPoint;
        }

        public override bool EventAllowsSelection
        {
            get
            {
                return false;
            }
        }

        public override bool CommandControlOn
        {
            get
            {
                return false;
            }
        }

        public override string OperationString
        {
            get
            {
                return "Idle";
            }
        }

        public override void StartActions()
        {
            base.StartActions();
            _selectionWindow = new DragSelectionWindowEntity(GetWindowRect(), viewContext);
            viewContext.Viewport.AddEntity(_selectionWindow);
        }

        /// <summary>
        /// Both the drawn window and the final box selection are built here from the same two
        /// points, so they always match.
        /// </summary>
        protected LORRAVIA2DRect GetWindowRect()
        {
            return new LORRAVIA2DRect(new LORRAVIA2DPoint(_startingPoint), new LORRAVIA2DPoint(_endingPoint));
        }

        public override void HandleMouseMove(Point pt)
        {
            // Only the end corner follows the cursor; the start corner stays where the drag began.
            _endingPoint = pt;
            _selectionWindow.UpdateRect(GetWindowRect());
            base.HandleMouseMove(pt);
        }

        public override bool CanComplete()
        {
            // One recorded event finishes the drag: the left-button release that CanAddEvent
            // accepts.
            return (events.Count == 1);
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }

        /// <summary>
        /// Only a left-button release counts; presses, other buttons and non-click actions are all
        /// rejected.
        /// </summary>
        protected bool IsActionLeftMouseButtonUp(UIEventAction action)
        {
            var mouseClick = action as MouseClickAction;
            return (mouseClick != null &&
                mouseClick.mb == MouseButton.Left &&
                mouseClick.mb_state == MouseButtonState.Released);
        }

        public override bool ProcessEvent(UIEventAction action)
        {
            return IsActionLeftMouseButtonUp(action);
        }

        protected override bool IsValidAction(UIEventAction action)
        {
            return IsActionLeftMouseButtonUp(action);
        }

        protected override bool CanAddEvent(UIEventAction action)
        {
            return IsActionLeftMouseButtonUp(action);
        }

        public override void Cleanup()
        {
            base.Cleanup();
            viewContext.Viewport.RemoveEntity(_selectionWindow);
        }

        protected override bool PerformEventCompletionActions()
        {
            // Selects with the rectangle last set by mouse moves.
            viewContext.BoxSelect(GetWindowRect());
            return true;
        }

        protected override Cursor GetCursorComponent()
        {
            return Cursors.None;
        }
    }

}
