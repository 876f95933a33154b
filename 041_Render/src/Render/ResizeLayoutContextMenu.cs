/*
 * Opens a context menu on a right-button input event over a viewport divider; its only optional
 * item, "Reset Viewports", restores the cached divider ratios.
 */
using System.Windows.Forms;

namespace Render
{
	public sealed class ResizeLayoutContextMenu : ViewportLayoutAction
	{
		/// <summary>
		/// When false, the menu still opens but has no items.
		/// </summary>
		public bool enable_reset_viewports = true;

		public ResizeLayoutContextMenu(ViewportLayoutActionList action_list) : base(action_list) { }

		protected override void _on_enabled()
		{
			viewport_layout.InputEvent += _handle_context_menu;
		}

		protected override void _on_disabled()
		{
			viewport_layout.InputEvent -= _handle_context_menu;
		}

		private void _handle_context_menu(object sender, MouseEventArgs args)
		{
			if (!enabled)
				return;
			
			if(!(args is MouseButtonEventArgs))
				return;
			
			MouseButtonEventArgs mouseEvent = (MouseButtonEventArgs)args;
			// The pressed state is not checked, so both press and release of the right button
			// reach this point.
			if (!mouseEvent.Button.HasFlag(MouseButtons.Right))
				return;
			
			var dividers = viewport_layout.get_dividers_under_point(mouseEvent.Location);
			int vertical_divider = dividers.Item1;
			int horizontal_divider = dividers.Item2;
			
			// Clicks that hit no divider leave the event to other handlers.
			if (vertical_divider == -1 && horizontal_divider == -1)
				return;
			
			var menu_items = new System.Collections.Generic.List<MenuItem>();
			if (enable_reset_viewports)
			{
				var item = new MenuItem("Reset Viewports");
				item.Click += (_1, _2) =>
				{
					viewport_layout.Layout.restore_divider_ratios_from_cached();
				};
				menu_items.Add(item);
			}
			
			var context_menu = new ContextMenu(menu_items.ToArray());
			context_menu.Show(viewport_layout, args.Location);
		}
	}
}
