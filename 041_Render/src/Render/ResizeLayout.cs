/*
 * Lets the user drag viewport dividers with the left mouse button. Mouse moves only change the
 * cursor according to which dividers lie under it. A left press on a divider starts a drag and
 * disables lower-priority actions; each later input event moves the grabbed dividers by the mouse
 * movement as a fraction of the layout size and raises Resized. A left release ends the drag and
 * re-enables those actions.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Render
{
	public sealed class ResizeLayout : ViewportLayoutAction
	{
		public event EventHandler Resized;
		
		/// <summary>
		/// The divider indices are -1 when no divider of that direction is grabbed.
		/// </summary>
		private bool _is_resizing;
		private int _divider_index_v, _divider_index_h;
		private Point _start_pos_pixels;

		public ResizeLayout(ViewportLayoutActionList parent_list) : base(parent_list)
		{
			_divider_index_v = -1;
			_divider_index_h = -1;
			_is_resizing = false;
		}

		protected override void _on_enabled()
		{
			viewport_layout.MouseMove += _update_cursor;
			viewport_layout.InputEvent += _handle_resizing;
		}

		/// <summary>
		/// Disabling mid-drag drops the drag state and resets the cursor.
		/// </summary>
		protected override void _on_disabled()
		{
			viewport_layout.MouseMove -= _update_cursor;
			viewport_layout.InputEvent -= _handle_resizing;
			_is_resizing = false;
			viewport_layout.Cursor = Cursors.Cross;
		}
		
		private void _update_cursor(object sender, MouseEventArgs args)
        {
            if (!enabled)
                return;


            // Item1 is the horizontal divider index and Item2 the vertical one; -1 means none.
            var dividers = viewport_layout.get_dividers_under_point(args.Location);

            var h = dividers.Item1;
            var v = dividers.Item2;
            if (h != -1 && v != -1)
                viewport_layout.Cursor = Cursors.SizeAll;
            else if (h != -1)
                viewport_layout.Cursor = Cursors.SizeNS;
            else if (v != -1)
                viewport_layout.Cursor = Cursors.SizeWE;
            else
                viewport_layout.Cursor = Cursors.Cross;

        }
		
		/// <summary>
		/// Two states: waiting for a left press on a divider, or dragging until a left release.
		/// </summary>
		private void _handle_resizing(object sender, MouseEventArgs args)
        {
	        
	        if (!enabled)
		        return;
	        
			if (!_is_resizing)
			{
				if(!(args is MouseButtonEventArgs))
					return;
				MouseButtonEventArgs mouseEvent = (MouseButtonEventArgs)args;
				if (!mouseEvent.Button.HasFlag(MouseButtons.Left))
					return;
				if (!mouseEvent.pressed)
					return;
				
				
				_start_pos_pixels = mouseEvent.Location;
                (_divider_index_h, _divider_index_v) = viewport_layout.get_dividers_under_point(mouseEvent.Location);
                // A drag starts when either divider is hit; grabbing both at a crossing moves them
                // together.
                _is_resizing = (_divider_index_v != -1 || _divider_index_h != -1);
                if (_is_resizing)
	                action_list.disable_lower_priority<ResizeLayout>();

                return;
			}
            else
            {
                if (args == null)
                    return;
	            

                var pos_pixels = args.Location;

                // Movement is turned into a fraction of the layout size: with a width of 800 px,
                // 40 px to the right adds 0.05 to the vertical divider position.
                var disp =
                (
                    (pos_pixels.X - _start_pos_pixels.X) / (double)viewport_layout.Size.Width,
                    (pos_pixels.Y - _start_pos_pixels.Y) / (double)viewport_layout.Size.Height
                );
                // The start point moves with every event, so each step applies only the movement
                // since the previous event.
                _start_pos_pixels = pos_pixels;

                if (_divider_index_h != -1)
                    viewport_layout.Layout.move_divider_h(_divider_index_h, viewport_layout.Layout.dividers_h[_divider_index_h] + disp.Item2);
                if (_divider_index_v != -1)
                    viewport_layout.Layout.move_divider_v(_divider_index_v, viewport_layout.Layout.dividers_v[_divider_index_v] + disp.Item1);
                

                Resized?.Invoke(this, EventArgs.Empty);
                viewport_layout.Invalidate();

                // The release event also carries movement, which is applied above before the drag
                // ends here.
                if (!(args is MouseButtonEventArgs))
					return;

				MouseButtonEventArgs mouseEvent = (MouseButtonEventArgs)args;
                if (mouseEvent.pressed)
                    return;

                if (!mouseEvent.Button.HasFlag(MouseButtons.Left))
                    return;

                _is_resizing = false;
                _divider_index_v = -1;
                _divider_index_h = -1;
                action_list.enable_lower_priority<ResizeLayout>();
                return;
            }
        }
	}
}
