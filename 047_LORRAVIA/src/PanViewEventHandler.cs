/*
 * Pans the view while the left mouse button is held. A left press stores the world point under the
 * cursor in the transform as the pan anchor. Each later move with the button down converts the
 * cursor to device coordinates and passes it to pan_window, then redraws. The handler never
 * completes by itself and stays active until it is cancelled.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    public class PanViewEventHandler : MouseEventHandler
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
        public PanViewEventHandler(CAD2DViewContext context) : base(context)
        {
        }

        public override bool CommandControlOn
        {
            get
            {
                return false;
            }
        }

        public override void HandleMouseMove(Point pt)
        {
            // Checks the live button state, not the recorded events, so releasing the button stops
            // panning without ending the handler.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point screenPoint = viewContext.Viewport.Transform.to_device_point(pt);
                viewContext.Viewport.Transform.pan_window(screenPoint);
                viewContext.Viewport.Invalidate();
            }
        }
        public override bool CanComplete()
        {
            return true;
        }

        protected override bool IsComplete()
        {
            // Always false, so accepted presses never finish the handler; a later press only sets
            // a new anchor.
            return false;
        }
        protected override bool IsValidAction(UIEventAction action)
        {
            var mouseClick = action as MouseClickAction;
            return (mouseClick?.mb == MouseButton.Left && mouseClick.mb_state == MouseButtonState.Pressed);
        }

        public override bool ProcessEvent(UIEventAction action)
        {
            var mouseClick = action as MouseClickAction;
            if (mouseClick != null && 
                mouseClick.mb == MouseButton.Left &&
                mouseClick.mb_state == MouseButtonState.Pressed)
            {
                // Each new left press replaces the anchor that the following moves pan from.
                viewContext.Viewport.Transform.set_pan_first_click_world(mouseClick.mouse_pt);
                return true;
            }
            return false;
        }

        protected override Cursor GetCursorComponent()
        {
            return Cursors.ScrollAll;
        }

        protected override string GetPromptComponent()
        {
            return "Left click and move the mouse to pan";
        }

        protected override List<KeyEventCommand> GetCommandListComponent()
        {
            // Cancel is the only key command offered here.
            return new List<KeyEventCommand> { CMD_CANCEL };
        }

        protected override string GetContextMenuComponent()
        {
            return ContextMenuHelper.append_menus("CancelContextMenuViewParam");
        }
        protected override bool PerformEventCompletionActions()
        {
            return true;
        }
    }
    


}
