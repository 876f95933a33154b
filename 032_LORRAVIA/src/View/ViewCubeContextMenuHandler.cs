/*
 * Viewport layout action that, while enabled, listens to the layout's input events and opens a
 * context menu of seven standard views on a right click over the view cube icon. Choosing an entry
 * sets that view, through the current layout settings of the display settings given by
 * set_display_settings, on the viewport that was under the mouse when the menu opened. Until those
 * settings are supplied, clicks are ignored.
 */
using Render;
using System;
using System.Linq;
using System.Windows.Forms;

namespace LORRAVIA.View
{
    
    public class ViewCubeContextMenuHandler : ViewportLayoutAction
    {
        private CADDisplaySettings _settings = null;
        
        public ViewCubeContextMenuHandler(ViewportLayoutActionList action_list) : base(action_list) { }

        public void set_display_settings(CADDisplaySettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Subscribing here and unsubscribing in _on_disabled ties the handler to the action's
        /// enabled state.
        /// </summary>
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
            if (_settings == null)
                return;

            if (enabled == false)
                return;

            MouseButtonEventArgs button_args = args as MouseButtonEventArgs;
            if (button_args == null)
                return;

            // HasFlag lets any press that includes the right button qualify.
            if (button_args.Button.HasFlag(MouseButtons.Right) == false)
                return;

            if (viewport_layout.IsMouseOverViewCubeIcon(args.Location) == false)
                return;

            var views = new ViewportLayoutSettings.View[]
            {
                ViewportLayoutSettings.View.Perspective,
                ViewportLayoutSettings.View.Front,
                ViewportLayoutSettings.View.Back,
                ViewportLayoutSettings.View.Top,
                ViewportLayoutSettings.View.Bottom,
                ViewportLayoutSettings.View.Left,
                ViewportLayoutSettings.View.Right
            };

            // The index is captured when the menu opens, so a later click changes the viewport
            // that was under the mouse then, not the one under it at click time.
            var current_viewport_index = viewport_layout.mouse_viewport_index;
            var menu_items = views.Select(view =>
            {

                // Each label uses the enum value's description attribute when it has one and falls
                // back to the plain enum name.
                var descriptive_label = view.GetAttribute<DescriptionWithFileLabelAttribute>()?.Description
                                         ?? Enum.GetName(typeof(ViewportLayoutSettings.View), view);

                MenuItem menu_item = new System.Windows.Forms.MenuItem($"Switch to {descriptive_label} view");

                menu_item.Click += (_, __) =>
                    _settings.get_current_viewport_layout_settings().set_view(current_viewport_index, view);

                return menu_item;

            }).ToArray();

            ContextMenu new_context_menu = new ContextMenu(menu_items);

            new_context_menu.Show(viewport_layout, args.Location);
        }

    }

}
