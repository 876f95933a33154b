/*
 * Two viewport layout actions keep the Eyeshot viewport layout in step with settings objects.
 * ViewportLayoutSettingsListener subscribes to one ViewportLayoutSettings object. On each change
 * it applies the layout and, for each viewport, the projection, rotation, zoom lock, starting view
 * and legend visibility. The nested CADDisplayListener watches a CADDisplaySettings object and
 * passes its current layout settings to the ViewportLayoutSettingsListener in the same action
 * list. Both setters unhook the old source before hooking the new one and apply the new state at
 * once.
 */
using devDept.Eyeshot;
using devDept.Graphics;
using Render;
using System;

namespace LORRAVIA.View
{
    public class ViewportLayoutSettingsListener : ViewportLayoutAction
    {
        private ViewportLayoutSettings _settings = null;
        public CADViewContext cad_view_context = null;

        public ViewportLayoutSettingsListener(ViewportLayoutActionList action_list) : base(action_list) { }

        /// <summary>
        /// Unhooking first stops a replaced settings object from still driving the viewports;
        /// passing null detaches the listener without applying anything.
        /// </summary>
        public void set_viewport_layout_settings(ViewportLayoutSettings settings)
        {
            if (_settings != null)
                _settings.Changed -= _on_setting_changed;

            _settings = settings;

            if (_settings != null)
            {
                _settings.Changed += _on_setting_changed;
                // Applies the new settings straight away instead of waiting for the next Changed
                // event.
                _on_setting_changed(_settings, EventArgs.Empty);
            }
        }

        private void _on_setting_changed(object sender, EventArgs e)
        {
            if (enabled == false)
                return;

            // Lower-priority actions are disabled while the properties are applied and re-enabled
            // at the end, so they do not react to the half-applied state.
            viewport_layout.ActionList.disable_lower_priority<ViewportLayoutSettingsListener>();
            viewport_layout.Invalidate();

            viewport_layout.Layout = _settings.layout;

            // Each property is read for the viewport at the same index, so settings are indexed
            // the same way as viewport_layout.Viewports.
            for (int viewport_index = 0; viewport_index < viewport_layout.Viewports.Count; viewport_index++)
            {
                Viewport viewport = viewport_layout.Viewports[viewport_index];

                viewport.Camera.ProjectionMode = _settings.get_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, viewport_index) ?
                                                            projectionType.Orthographic : projectionType.Perspective;

                viewport.Rotate.Enabled = _settings.get_viewport_property(ViewportLayoutSettings.ViewportProperty.RotationEnabled, viewport_index);
                // ZoomLocked works the opposite way to Zoom.Enabled: true locks the zoom.
                viewport.Zoom.Enabled = !_settings.get_viewport_property(ViewportLayoutSettings.ViewportProperty.ZoomLocked, viewport_index);
                
                // InitialView keeps the mapped view as the viewport's starting view, and SetView
                // applies it at once.
                viewport.InitialView = _view_to_viewType(_settings.get_view(viewport_index));
                viewport.SetView(viewport.InitialView);

                _set_viewport_legend_visible_by_index(viewport_index, _settings.get_viewport_property(ViewportLayoutSettings.ViewportProperty.ShowLegend, viewport_index));
            }

            viewport_layout.ActionList.enable_lower_priority<ViewportLayoutSettingsListener>();
        }

        private void _set_viewport_legend_visible_by_index(int viewport_index, bool show)
        {
            // Without a view context or legends, legend visibility is left as it is; otherwise
            // every legend set must have an entry at each viewport index, or indexing throws.
            ViewportLayoutLegend[] legends = cad_view_context?.get_viewport_layout_legends();

            if (legends == null)
                return;

            foreach (var legend in legends)
            {
                legend.Legends[viewport_index].SetVisible(show);
            }
        }

        // We need to define this function as the devDept.Eyeshot.viewType and the
        // ViewportLayoutSettings.View have diff handed-ness in page coordinates and
        // camera locationa.
        private viewType _view_to_viewType(ViewportLayoutSettings.View view)
        {
            // For example, Top maps to Eyeshot's Bottom and Left maps to Right, while Front and
            // Back map to themselves; Perspective and any unlisted value fall back to
            // IsometricRight.
            switch (view)
            {
                case ViewportLayoutSettings.View.Perspective:
                    return viewType.IsometricRight;
                case ViewportLayoutSettings.View.Top:
                    return viewType.Bottom;
                case ViewportLayoutSettings.View.Bottom:
                    return viewType.Top;
                case ViewportLayoutSettings.View.Left:
                    return viewType.Right;
                case ViewportLayoutSettings.View.Right:
                    return viewType.Left;
                case ViewportLayoutSettings.View.Front:
                    return viewType.Front;
                case ViewportLayoutSettings.View.Back:
                    return viewType.Back;
                default:
                    return viewType.IsometricRight;
            }
        }

        public class CADDisplayListener : ViewportLayoutAction
        {
            private CADDisplaySettings _display_settings;
            private ViewportLayoutSettingsListener _layout_settings_listener;

            public CADDisplayListener(ViewportLayoutActionList action_list) : base(action_list) { }

            public CADDisplaySettings DisplaySettings => _display_settings;

            public void set_cad_display(CADDisplaySettings display_settings)
            {
                // Both events are unhooked from the old display so only the newest display drives
                // the viewports.
                if(_display_settings != null)
                {
                    _display_settings.viewport_settings.CollectionChanged -= _on_viewport_settings_collection_changed;
                    _display_settings.current_viewport_layout_settings_changed -= _on_viewport_settings_changed;
                }

                _display_settings = display_settings;

                if (_display_settings != null)
                {
                    _display_settings.viewport_settings.CollectionChanged += _on_viewport_settings_collection_changed;
                    _display_settings.current_viewport_layout_settings_changed += _on_viewport_settings_changed;

                    // The listener is looked up only when a non-null display is set, so a
                    // ViewportLayoutSettingsListener must already be in the action list by then.
                    _layout_settings_listener = viewport_layout.ActionList.get<ViewportLayoutSettingsListener>();
                    _on_viewport_settings_changed(_display_settings, EventArgs.Empty);
                }
            }

            private void _on_viewport_settings_changed(object sender, EventArgs e)
            {
                _layout_settings_listener.set_viewport_layout_settings(_display_settings.get_current_viewport_layout_settings());
            }

            /// <summary>
            /// Collection changes are handled the same way as a change of the current layout:
            /// whatever the kind of change, the current settings are fetched again and handed on.
            /// </summary>
            private void _on_viewport_settings_collection_changed
                (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                _layout_settings_listener.set_viewport_layout_settings(_display_settings.get_current_viewport_layout_settings());
            }
        }
    }
}
