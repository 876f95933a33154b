/*
 * While the middle button is held, the layout switches to simple drawing and, unless edges should
 * show during manipulation, rendered edges are hidden. On release, the values saved at the press
 * are written back.
 */
using System.Windows.Forms;

namespace Render
{
    public sealed class UseRealtimeRenderSettingsOnRotation : ViewportLayoutAction
    {
        /// <summary>
        /// Saved on the middle press and written back on release, so any change made to these
        /// settings during the drag is overwritten.
        /// </summary>
        private bool _previous_simple_drawing_enabled;
        private bool _previous_rendered_show_edges;

        public UseRealtimeRenderSettingsOnRotation(ViewportLayoutActionList action_list) : base(action_list) { }

        protected override void _on_enabled()
        {
            viewport_layout.InputEvent += _on_input_event;
        }

        protected override void _on_disabled()
        {
            viewport_layout.InputEvent -= _on_input_event;
        }

        private void _on_input_event(object sender, MouseEventArgs args)
        {
            if (!enabled) return;
            if (args is not MouseButtonEventArgs e) return;
            if (!e.Button.HasFlag(MouseButtons.Middle)) return;
            if (e.pressed)
            {
                // The edge setting is saved and restored only under this same check. If
                // ShowEdgesDuringManipulation changes during the drag, the press and the release
                // take different branches.
                if (!viewport_layout.ShowEdgesDuringManipulation)
                {
                    _previous_rendered_show_edges = viewport_layout.Rendered.ShowEdges;
                    viewport_layout.Rendered.ShowEdges = false;
                }

                _previous_simple_drawing_enabled = viewport_layout.simple_drawing_enabled;
                viewport_layout.simple_drawing_enabled = true;
            }
            else if (!e.pressed)
            {
                if (!viewport_layout.ShowEdgesDuringManipulation)
                    viewport_layout.Rendered.ShowEdges = _previous_rendered_show_edges;
                viewport_layout.simple_drawing_enabled = _previous_simple_drawing_enabled;
            }
        }
    }
}
