/*
 * Zooms the view to a window picked with two left-button presses. After the first press, each
 * mouse move redraws a rubber-band rectangle from that press to the cursor. The second press
 * completes the handler, which pops both clicks, zooms to the rectangle they span and clears the
 * drawn window. Undoing the first press also clears the rectangle. StartActions creates the window
 * entity and Cleanup removes it.
 */
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    public class ZoomWindowEventHandler : MouseEventHandler
    {
        public override string OperationString
        {
            get
            {
                return "Idle";
            }
        }

        public override bool EventAllowsSelection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Rubber-band rectangle; it starts empty and is reset to empty after an undo or on
        /// completion.
        /// </summary>
        private SelectionWindowEntity _zoomWindow;

        public ZoomWindowEventHandler(CAD2DViewContext context) : base(context) { }

        public override bool CommandControlOn
        {
            get
            {
                return false;
            }
        }

        public override void StartActions()
        {
            base.StartActions();
            _zoomWindow = new SelectionWindowEntity(LORRAVIA2DRect.Empty);
            viewContext.Viewport.AddEntity(_zoomWindow);
        }

        public override void HandleMouseMove(Point pt)
        {
            // Nothing is drawn until the first press is recorded; the rectangle then always runs
            // from that press to the cursor.
            var mclk = CurrentEvent() as MouseClickAction;
            if (mclk != null && mclk.pt_set)
            {
                var rect = new LORRAVIA2DRect(new LORRAVIA2DPoint(mclk.mouse_pt), new LORRAVIA2DPoint(pt));
                _zoomWindow?.UpdateRect(rect);
            }
        }

        protected override bool UndoAction(UIEventAction action)
        {
            // Only an undone left press hides the rectangle; any other action falls back to the
            // base undo.
            var mouseClick = action as MouseClickAction;
            if (mouseClick!= null &&
                mouseClick.mb == MouseButton.Left &&
                mouseClick.mb_state == MouseButtonState.Pressed)
            {
                _zoomWindow?.UpdateRect(LORRAVIA2DRect.Empty);
                return true;
            }
            return base.UndoAction(action);
        }

        public override bool CanComplete()
        {
            // Two recorded presses, one for each corner, finish the window.
            return (events.Count == 2);
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }

        protected override bool IsValidAction(UIEventAction action)
        {
            var mouseClick = action as MouseClickAction;
            return (mouseClick != null && 
                mouseClick.mb == MouseButton.Left &&
                mouseClick.mb_state == MouseButtonState.Pressed);
        }

        protected override bool CanAddEvent(UIEventAction action)
        {
            return IsValidAction(action);
        }

        public override bool ProcessEvent(UIEventAction action)
        {
            var mouseClick = action as MouseClickAction;
            if (mouseClick != null && 
                mouseClick.mb == MouseButton.Left &&
                mouseClick.mb_state == MouseButtonState.Pressed) 
            {
                return true;
            }
            return false;
        }

        protected override Cursor GetCursorComponent()
        {
            return Cursors.Cross;
        }

        protected override string GetPromptComponent()
        {
            if (events.Count == 0)
            {
                return "Enter first corner of window";
            }
            else
            {
                return "Enter second corner of window to finish";
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            viewContext.Viewport.RemoveEntity(_zoomWindow);
        }

        protected override bool PerformEventCompletionActions()
        {
            // Events come off newest first, so the second corner is popped before the first.
            // Example: presses at (10,20) and then (110,80) give a rectangle with those points as
            // opposite corners, which is passed to zoom_extents.
            var pt2 = events.Pop() as MouseClickAction;
            var pt1 = events.Pop() as MouseClickAction;
            if (pt1 == null || pt2 == null)
            {
                return false;
            }
            var rect = new LORRAVIA2DRect(new LORRAVIA2DPoint(pt1.mouse_pt), new LORRAVIA2DPoint(pt2.mouse_pt));
            viewContext?.Viewport?.Transform?.zoom_extents(rect.TopLeft(), rect.BottomRight(), false);
            // Emptying the rectangle hides the rubber band once the zoom is applied.
            rect = LORRAVIA2DRect.Empty;
            _zoomWindow?.UpdateRect(rect);
            viewContext?.Viewport.Invalidate();
            return true;
        }
    }
}
