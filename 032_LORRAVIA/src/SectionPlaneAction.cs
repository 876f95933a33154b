/*
 * Captures a two-click line in viewport pixels and draws a rubber-band preview from the first
 * click to the cursor. DrawPlaneAction records the first left click as the start and the second as
 * the end, raising LineFinished and disabling itself at the second. DrawPlaneLine reads the start
 * point each frame and draws a segment to the live mouse position.
 */
using System;

using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using MouseButtons = System.Windows.Forms.MouseButtons;
using Colors = System.Windows.Media.Colors;
using Cursors = System.Windows.Forms.Cursors;
using Point = System.Drawing.Point;

namespace LORRAVIA
{
    public class DrawPlaneAction : Render.ViewportLayoutAction
    {
        Point? _first_point;
        Point? _second_point;

        public DrawPlaneAction(Render.ViewportLayoutActionList action_list) : base(action_list)
        {
        }

        protected override void _on_attached()
        {

        }

        protected override void _on_enabled()
        {
            // Removing the handler before adding it keeps a repeated enable from subscribing it
            // twice.
            viewport_layout.InputEvent -= _on_input_event;
            viewport_layout.InputEvent += _on_input_event;

            CommandList.DoneMenuEventHandler += DoneMenuHandler;
            CommandList.CancelMenuEventHandler += CancelMenuHandler;

            viewport_layout.Cursor = Cursors.Cross;
        }

        protected override void _on_disabled()
        {
            viewport_layout.InputEvent -= _on_input_event;
            CommandList.DoneMenuEventHandler -= DoneMenuHandler;
            CommandList.CancelMenuEventHandler -= CancelMenuHandler;
            // Both points are cleared on disable, so the next enable starts from an empty line.
            _first_point = null;
            _second_point = null;

            viewport_layout.Cursor = Cursors.Default;
        }

        void _on_input_event(object sender, MouseEventArgs args)
        {

            var correct_args = args as Render.MouseButtonEventArgs;
            if (correct_args == null) { return; }
            if (!correct_args.pressed) { return; }

            // There is no return after the menu, so a press that also carries the left flag still
            // records a point.
            if (args.Button.HasFlag(MouseButtons.Right))
            {
                ShowContextMenu?.Invoke(sender, args);
            }

            if (!args.Button.HasFlag(MouseButtons.Left)) { return; }
            if (!_first_point.HasValue)
            {
                // Returning here keeps the same click from also being taken as the end point.
                _first_point = viewport_layout.local_mouse_position;
                return;
            }

            if (!_second_point.HasValue)
            {
                _second_point = viewport_layout.local_mouse_position;
                // The second click completes the line at once, with no Done needed; listeners read
                // both points before the action is disabled.
                LineFinished?.Invoke(this, EventArgs.Empty);
                base.disable();
            }
        }

        /// <summary>
        /// Item2 stays null until the second click; both are null after a cancel or a disable.
        /// </summary>
        public (Point?, Point?) get_points()
        {
            return (_first_point, _second_point);
        }

         public void DoneMenuHandler(Object sender, DoneCancelMenuEventArgs e)
        {
            Done();
        }

        public void Done()
        {
            LineFinished?.Invoke(this, EventArgs.Empty);
            base.disable();
        }

        public void CancelMenuHandler(Object sender, DoneCancelMenuEventArgs e)
        {
            Cancel();
        }

        public void Cancel()
        {
            // Clearing before raising LineFinished lets listeners see (null, null) and tell a
            // cancel from a finished line.
            _first_point = null;
            _second_point = null;
            LineFinished?.Invoke(this, EventArgs.Empty);
            base.disable();
        }

        public event EventHandler<EventArgs> LineFinished;

        public event EventHandler ShowContextMenu;

    }

    public class DrawPlaneLine : Render.IViewportLayoutOverlayDrawer
    {
        public void draw(Render.BaseViewportLayout viewport_layout, devDept.Eyeshot.Environment.DrawSceneParams my_params)
        {
            DrawPlaneAction action = viewport_layout.ActionList.get<DrawPlaneAction>();

            if (action == null)
            {
                return;
            }

            // Only the start point is drawn; the other end follows the cursor.
            Point? point = action.get_points().Item1;
            if (!point.HasValue)
            {
                return;
            }
            Point line_p1 = point.Value;
            Point line_p2 = viewport_layout.local_mouse_position;

            OpenGL.gl.Color3f(Colors.Fuchsia.R / 255f, Colors.Fuchsia.G / 255f, Colors.Fuchsia.B / 255f);
            OpenGL.gl.Begin(OpenGL.BeginMode.LINES);
            // Y is flipped because OpenGL window coordinates start at the bottom left.
            OpenGL.gl.Vertex2i(line_p1.X, viewport_layout.Viewports[0].Size.Height - line_p1.Y);
            OpenGL.gl.Vertex2i(line_p2.X, viewport_layout.Viewports[0].Size.Height - line_p2.Y);
            OpenGL.gl.End();
            viewport_layout.Invalidate();
        }
    }
}
