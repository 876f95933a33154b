/*
 * Turns a left-button drag in rectangle region mode into a box selection. A press records the
 * start point. A move past the pixel threshold marks the drag as a real box selection and disables
 * point-click selection. On release the rubber band is normalised and passed to
 * Selection.BoxSelect with the layout's current selection behaviour and the active pieces. After
 * that, lower-priority actions and point-click selection are enabled again. The start point is
 * exposed for the overlay drawer added on attach.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using devDept.Eyeshot;
using devDept.Geometry;

using LORRAVIA;

using Point = System.Drawing.Point;

namespace Render
{
    public sealed class BoxSelect : SelectionAction
    {
        /// <summary>
        /// Compared with the squared pixel distance, so the threshold is squared too; a move of
        /// (6,8) from the start gives 36+64=100, which is not below 100 and starts the box.
        /// </summary>
        public const double distance_threshold_to_start_box_select_pixels = 10;

        private bool _is_selecting = false;
        public bool is_selecting => _is_selecting;

        private Point _start_point = default;
        public Point start_point => new(_start_point.X, _start_point.Y);

        private bool _is_dragging = false;

        public BoxSelect(ViewportLayoutActionList action_list) : base(action_list) { }

        protected override void _on_attached()
        {
            viewport_layout.OverlayDrawerList.add<SelectBoxDrawer>(true);
        }

        protected override void _on_enabled()
        {
            // With no active pieces the handler is never subscribed, so the action does nothing
            // until it is enabled again.
            if (active_pieces is null) return;
            viewport_layout.InputEvent += _unhandled_input_event;
        }

        protected override void _on_disabled()
        {
            viewport_layout.InputEvent -= _unhandled_input_event;
            // Both flags are cleared so that a press made before disabling cannot finish as a box
            // selection later.
            _is_selecting = false;
            _is_dragging = false;
        }

        private void _unhandled_input_event(object sender, MouseEventArgs args)
        {
            if (!enabled) return;
            if (!_common_selection_conditions(args)) return;
            if (viewport_layout.Selection.region_draw_mode != Selection.RegionDrawMode.Rectangle) return;
            if (viewport_layout.ActionMode != actionType.None) return;

            if (_is_dragging && !_is_selecting)
            {
                if (args is MouseMoveEventArgs mouse_move_args)
                {
                    var diff = new Point
                    (
                        mouse_move_args.Location.X - _start_point.X,
                        mouse_move_args.Location.Y - _start_point.Y
                    );
                    var length = diff.X * diff.X + diff.Y * diff.Y;

                    if (length < distance_threshold_to_start_box_select_pixels * distance_threshold_to_start_box_select_pixels) return;
                    _is_selecting = true;
                    action_list.get<PointClickSelect>()?.disable();
                }
            }

            // Move events that pass the threshold check stop here; only button events go on.
            if (args is not MouseButtonEventArgs mouse_button_args) return;
            if (!mouse_button_args.Button.HasFlag(MouseButtons.Left)) return;

            if (!_is_dragging && mouse_button_args.pressed)
            {
                _is_dragging = true;
                _is_selecting = false;
                _start_point = new Point(mouse_button_args.X, mouse_button_args.Y);
            }
            else if (!mouse_button_args.pressed)
            {
                bool box_select = _is_selecting;
                bool drag = _is_dragging;
                _is_selecting = false;
                _is_dragging = false;
                // A release that never crossed the threshold counts as a click and is left to
                // point-click selection.
                if (!box_select || !drag) return;

                var drag_to = new Point(mouse_button_args.X, mouse_button_args.Y);

                var rubber_band = new Rectangle(_start_point,
                    new Size(drag_to.X - _start_point.X, drag_to.Y - _start_point.Y));

                // Width and height are negative when dragging up or left. For example, start
                // (100,100) and release (40,60) give size (-60,-40), which is normalised to the
                // rectangle (40,60,60,40).
                Selection.BoxSelect(new Rectangle(
                    Math.Min(rubber_band.X + rubber_band.Width, rubber_band.X),
                    Math.Min(rubber_band.Y + rubber_band.Height, rubber_band.Y),
                    Math.Abs(rubber_band.Width),
                    Math.Abs(rubber_band.Height)
                ), viewport_layout.Selection.get_selection_behaviour(), viewport_layout, active_pieces);

                action_list.enable_lower_priority<BoxSelect>();
                action_list.get<PointClickSelect>()?.enable();
            }
        }
    }
}
