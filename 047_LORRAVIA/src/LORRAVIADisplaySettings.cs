using System;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Base of a drawing program's display settings: the dock positions of content laid over a
    /// view, the theme shared by every view, and the defaults, XML and property-tree hooks that
    /// derived settings extend.
    /// </summary>
    public abstract class LORRAVIADisplaySettings : PropertyChangedRaiser, IRFCProperty
    {
        /// <summary>
        /// Where content laid over a view (such as the command prompt) is docked. The compass
        /// names are the same positions as the corner and edge names.
        /// </summary>
        public enum viewContentAlignment
        {
            [DescriptionWithFileLabel("Bottom Left", "BottomLeft")]
            left_bottom = 0,
            [DescriptionWithFileLabel("Bottom Centre", "BottomCentre")]
            center_bottom = 1,
            [DescriptionWithFileLabel("Bottom Right", "BottomRight")]
            right_bottom = 2,
            [DescriptionWithFileLabel("Middle Left", "MiddleLeft")]
            left_middle = 3,
            [DescriptionWithFileLabel("Middle Right", "MiddleRight")]
            right_middle = 4,
            [DescriptionWithFileLabel("Top Left", "TopLeft")]
            left_top = 5,
            [DescriptionWithFileLabel("Top Centre", "TopCentre")]
            center_top = 6,
            [DescriptionWithFileLabel("Top Right", "TopRight")]
            right_top = 7,

            BottomLeft = left_bottom,
            SW = left_bottom,
            S = center_bottom,
            SE = right_bottom,
            NW = left_top,
            N = center_top,
            NE = right_top,
        }

        /// <summary>
        /// Font size of annotation labels when none is set.
        /// </summary>
        public const double DEFAULT_FONT_SIZE = 12;

        public static double GetDefaultFontSize()
        {
            return DEFAULT_FONT_SIZE;
        }

        /// <summary>
        /// The theme the views are drawn in (one of the ThemeControl preset ids), shared by every
        /// display settings object.
        /// </summary>
        public static Guid SelectedTheme { get; set; } = Guid.Empty;

        /// <summary>
        /// Selects the default theme: always when reset is true, otherwise only when no theme is
        /// selected yet.
        /// </summary>
        public static void setup_default_themes(bool reset)
        {
            if (reset || SelectedTheme == Guid.Empty)
                SelectedTheme = ThemeControl.PRESET_DEFAULT_ID;
        }

        private bool _showStatusBarGroupLabels = true;

        /// <summary>
        /// Whether the status bar shows the caption of each button group.
        /// </summary>
        public bool ShowStatusBarGroupLabels
        {
            get { return _showStatusBarGroupLabels; }
            set { _set_field_and_notify_if_changed(ref _showStatusBarGroupLabels, value); }
        }

        /// <summary>
        /// Called when the program's theme has changed: the colours that follow the theme are set
        /// again and "themeChanged" is raised, so views redraw with them.
        /// </summary>
        public void setThemeChanged()
        {
            restore_default_themed_colors();
            RaisePropertyChanged("themeChanged");
        }

        /// <summary>
        /// Sets the colours that follow the theme back to the current theme's.
        /// </summary>
        protected abstract void restore_default_themed_colors();

        /// <summary>
        /// Puts every setting back to its default.
        /// </summary>
        public virtual void restore_defaults()
        {
        }

        /// <summary>
        /// Reads the settings from an XML element.
        /// </summary>
        public virtual void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
        }

        /// <summary>
        /// Writes the settings into an XML element and returns it.
        /// </summary>
        public virtual XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            return xElement;
        }

        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            return new RFCPropertyTree(this);
        }
    }
}
