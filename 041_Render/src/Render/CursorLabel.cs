/*
 * Draws a label of up to three lines (prefix, main text, suffix) next to the mouse cursor as a
 * viewport overlay, and each line has its own show flag. draw returns early when every flag is off
 * or the mouse is outside the active viewport. It then renders FormattedLabel with or without a
 * background colour. Hide saves the flags and turns them off, and Restore returns to what the last
 * Hide saved.
 */
using devDept.Eyeshot;
using static devDept.Eyeshot.Environment;
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Render
{
    public class CursorLabel : IViewportLayoutOverlayDrawer
    {
        public void draw(BaseViewportLayout viewport_layout, DrawSceneParams my_params)
        {
            bool show_any = ShowMainText || ShowLabelPrefix || ShowSuffix;
            if (!show_any)
            {
                return;
            }
            // Only the active viewport is tested, so a cursor over any other viewport draws
            // nothing.
            if (!viewport_layout.inside_viewport(viewport_layout.local_mouse_position, viewport_layout.ActiveViewportIndex))
            {
                return;
            }
            var background = BackgroundTextColor;
            var foreground = ForegroundTextColor;
            if (background != null && foreground != null)
            {
                // Text sits 10 px right of the cursor, and its Y is Height minus mouse Y minus 10:
                // for a 600 px tall layout and the mouse at (100, 50) it anchors at (110, 540).
                // This overload also takes the background colour and a Rotate180FlipX flip.
                viewport_layout.draw_text(viewport_layout.local_mouse_position.X + 10, viewport_layout.Size.Height - viewport_layout.local_mouse_position.Y - 10, FormattedLabel, new Font("Arial", 8.25f), foreground.Value, background.Value, ContentAlignment.BottomLeft, RotateFlipType.Rotate180FlipX);
                return;
            }

            // Reached only when no background colour is set; with no foreground colour either,
            // nothing is drawn.
            if (foreground != null)
            {
                viewport_layout.draw_text(viewport_layout.local_mouse_position.X + 10, viewport_layout.Size.Height - viewport_layout.local_mouse_position.Y - 10, FormattedLabel, new Font("Arial", 8.25f), foreground.Value, ContentAlignment.BottomLeft);
                return;
            }
        }

        #region properties

        private Color? BackgroundTextColor_ = null;
        public Color? BackgroundTextColor { get => BackgroundTextColor_; set => BackgroundTextColor_ = value; }

        private Color? ForegroundTextColor_ = null;
        /// <summary>
        /// With no explicit colour set, the getter falls back to the theme's CursorTextColor, so
        /// assigning null reverts to the theme colour.
        /// </summary>
        public Color? ForegroundTextColor { get => ForegroundTextColor_ == null ? ThemeControl.GetViewportColor("CursorTextColor") : ForegroundTextColor_; set => ForegroundTextColor_ = value; }

        private bool _previous_show_cursor_label = true;
        private bool _show_cursor_label = true;
        public bool ShowMainText
        {
            get => _show_cursor_label;
            set
            {
                if (_show_cursor_label != value)
                {
                    _show_cursor_label = value;
                }
            }
        }
        public string MainText = "";

        private bool _previous_label_prefix = true;
        private bool _show_label_prefix = true;
        public bool ShowLabelPrefix
        {
            get => _show_label_prefix;
            set
            {
                // Unlike the other two flags, every set of ShowLabelPrefix first records the
                // current value as the one Restore returns to.
                if (_previous_label_prefix != _show_label_prefix)
                    _previous_label_prefix = _show_label_prefix;
                if (_show_label_prefix != value)
                {
                    _show_label_prefix = value;
                }
            }
        }
        public string Prefix = "";

        private bool _previous_label_suffix = true;
        private bool _show_label_suffix = true;
        public bool ShowSuffix
        {
            get => _show_label_suffix;
            set
            {
                if (_show_label_suffix != value)
                {
                    _show_label_suffix = value;
                }
            }
        }
        public string Suffix = "";

        public void Restore()
        {
            ShowMainText = _previous_show_cursor_label;
            ShowLabelPrefix = _previous_label_prefix;
            ShowSuffix = _previous_label_suffix;
        }
        /// <summary>
        /// Calling Hide twice in a row saves the already false flags, so a later Restore keeps the
        /// label hidden.
        /// </summary>
        public void Hide()
        {
            if (_previous_show_cursor_label != _show_cursor_label)
                _previous_show_cursor_label = _show_cursor_label;
            ShowMainText = false;

            if (_previous_label_prefix != _show_label_prefix)
                _previous_label_prefix = _show_label_prefix;
            ShowLabelPrefix = false;

            if (_previous_label_suffix != _show_label_suffix)
                _previous_label_suffix = _show_label_suffix;
            ShowSuffix = false;
        }

        /// <summary>
        /// Only parts whose flag is on and whose text is non-empty are joined, each followed by a
        /// newline except the suffix: Prefix "P", empty MainText and Suffix "S" give "P\nS", and a
        /// prefix alone gives "P\n".
        /// </summary>
        public string FormattedLabel => (ShowLabelPrefix && !string.IsNullOrEmpty(Prefix) ? Prefix + "\n" : "")
            + (ShowMainText && !string.IsNullOrEmpty(MainText) ? MainText + "\n" : "")
            + (ShowSuffix && !string.IsNullOrEmpty(Suffix) ? Suffix : "");

        #endregion

    }
}
