/*
 * Makes the viewport the mouse enters the active one while this action is enabled. It subscribes
 * to the layout's ViewportMouseEntered event on enable and unsubscribes on disable.
 */
using System.Windows.Forms;

namespace Render
{
    public sealed class ActivateViewportUnderMouse : ViewportLayoutAction
    {
        public ActivateViewportUnderMouse(ViewportLayoutActionList parent_list) : base(parent_list) { }

        protected override void _on_disabled()
        {
            viewport_layout.ViewportMouseEntered -= _make_viewport_under_mouse_active;
        }

        protected override void _on_enabled()
        {
            viewport_layout.ViewportMouseEntered += _make_viewport_under_mouse_active;
        }

        private void _make_viewport_under_mouse_active(object sender, int viewport_index)
        {
            if (!enabled) return;
            viewport_layout.ActiveViewportIndex = viewport_index;
            // Focus gives the layout keyboard input, and Invalidate repaints it so the new active
            // viewport shows at once.
            viewport_layout.Focus();
            viewport_layout.Invalidate();
        }
    }
}
