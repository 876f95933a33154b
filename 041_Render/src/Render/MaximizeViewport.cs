/*
 * Switches between the current grid layout and a 1x1 layout showing one viewport. A left
 * double-click maximizes the viewport under the mouse, or restores the saved layout if one is
 * stored. The double-click is ignored while locked or while point-click selection has a hit piece.
 * The 1x1 layouts are cached per viewport index. Maximized or UnMaximized, followed by
 * viewportMaximizeToggled, fire on each switch. Disabling unsubscribes and restores the saved
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Render
{
    public sealed class MaximizeViewport : ViewportLayoutAction
    {
        public event EventHandler? Maximized;
        public event EventHandler? UnMaximized;

        public int current_maximized_viewport_index { get; private set; } = -1;
        public bool viewport_is_currently_maximized => current_maximized_viewport_index != -1;
        /// <summary>
        /// Keyed by viewport index, so each 1x1 layout is built once and reused on later maximizes.
        /// </summary>
        private Dictionary<int, GridLayout> _cached_maximized_layouts;
        /// <summary>
        /// Non-null only while a maximize is in effect; the double-click handler uses it to choose
        /// the direction of the toggle.
        /// </summary>
        private GridLayout _original_layout;

        private bool _is_locked = false;
        public Action viewportMaximizeToggled;

        public MaximizeViewport(ViewportLayoutActionList action_list) : base(action_list)
        {
            _cached_maximized_layouts = new();
            _original_layout = null;
        }

        public void maximize_viewport(int viewport_index)
        {
            if (!_cached_maximized_layouts.TryGetValue(viewport_index, out GridLayout maximized_layout))
            {
                maximized_layout = new GridLayout(1, 1);
                maximized_layout.set_item(viewport_index, 0, 0, 1, 1);
                _cached_maximized_layouts[viewport_index] = maximized_layout;
            }

            // The layout in use is saved before switching, so reset_to_original_layout can put it
            // back.
            _original_layout = viewport_layout.Layout;
            current_maximized_viewport_index = viewport_index;
            viewport_layout.Layout = maximized_layout;
            Maximized?.Invoke(this, EventArgs.Empty);

            viewportMaximizeToggled?.Invoke();
        }

        protected override void _on_enabled()
        {
            viewport_layout.MouseDoubleClick += _toggle_maximized_viewport;
        }

        private void _toggle_maximized_viewport(Object sender, MouseEventArgs e)
        {
            if (!enabled || _is_locked) return;
            if (action_list.get<PointClickSelect>()?.active_pieces?.HitPiece is not null) return;
            if (!e.Button.HasFlag(MouseButtons.Left)) return;

            int viewport_under_mouse = viewport_layout.get_viewport_with_mouse();

            if (_original_layout is null)
            {
                maximize_viewport(viewport_under_mouse);
            }
            else reset_to_original_layout();
        }

        public void reset_to_original_layout()
        {
            if (viewport_layout is null) return;
            // When nothing is saved there is nothing to restore, so no events fire and the index
            // stays as it is.
            if (_original_layout is null) return;

            viewport_layout.Layout = _original_layout;
            _original_layout = null;
            current_maximized_viewport_index = -1;
            UnMaximized?.Invoke(this, EventArgs.Empty);

            viewportMaximizeToggled?.Invoke();
        }

        public void lock_layout() => _is_locked = true;
        public void unlock_layout() => _is_locked = false;

        protected override void _on_disabled()
        {
            viewport_layout.MouseDoubleClick -= _toggle_maximized_viewport;
            // Restoring on disable means the layout does not stay maximized with no double-click
            // left to undo it.
            reset_to_original_layout();
        }
    }
}
