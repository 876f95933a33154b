using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// How a table drawn over the viewports looks and where it sits: its fonts and colours, the
    /// viewport and alignment it is placed at (or its floating position), and which of its rows
    /// and columns are shown.
    /// </summary>
    public class OverlayTableSettings
    {
        public const string DEFAULT_FONT_NAME = "Calibri";
        public const double DEFAULT_FONT_SIZE = 8;

        /// <summary>
        /// The look the user made the default in this run; null while the program's defaults hold.
        /// </summary>
        private static OverlayTableSettings _userDefaults;

        /// <summary>
        /// A table with the user's default look (the program's when the user set none).
        /// </summary>
        public OverlayTableSettings()
        {
            RowSettings = new ObservableCollection<OverlayTableRowSettings>();
            ColSettings = new ObservableCollection<OverlayTableColSettings>();
            if (_userDefaults != null)
            {
                CopyFrom(_userDefaults);
            }
        }

        /// <summary>
        /// Makes the look of this table (fonts and colours) the default of new tables.
        /// </summary>
        public void set_user_defaults()
        {
            var defaults = new OverlayTableSettings();
            defaults.CopyFrom(this);
            _userDefaults = defaults;
        }

        /// <summary>
        /// Puts this table's look back to the program's defaults, which new tables take again.
        /// </summary>
        public void set_program_defaults()
        {
            _userDefaults = null;
            CopyFrom(new OverlayTableSettings());
        }

        #region Placement

        /// <summary>
        /// The viewport the table is drawn in.
        /// </summary>
        public int ViewportIndex { get; set; } = 0;

        /// <summary>
        /// The corner or side of the viewport the table is aligned to.
        /// </summary>
        public ContentAlignment ViewportAlignment { get; set; } = ContentAlignment.TopLeft;

        /// <summary>
        /// How the table's content is aligned at that place.
        /// </summary>
        public ContentAlignment TableAlignment { get; set; } = ContentAlignment.TopLeft;

        /// <summary>
        /// Whether the table floats at OverlayPositionPercentage instead of being aligned.
        /// </summary>
        public bool IsFloatingEnabled { get; set; } = false;

        /// <summary>
        /// The floating position as percentages (0 to 100) of the viewport's width and height.
        /// </summary>
        public PointF OverlayPositionPercentage { get; set; } = new PointF(0, 0);

        #endregion

        #region Style

        public string FontName { get; set; } = DEFAULT_FONT_NAME;
        public double FontSize { get; set; } = DEFAULT_FONT_SIZE;
        public string FontStyle { get; set; } = "Regular";
        public System.Windows.Media.Color FontColor { get; set; } = System.Windows.Media.Color.FromRgb(20, 20, 20);

        /// <summary>
        /// Colour of the table's lines.
        /// </summary>
        public System.Windows.Media.Color TableColor { get; set; } = System.Windows.Media.Color.FromRgb(20, 20, 20);

        /// <summary>
        /// Background of the body cells.
        /// </summary>
        public System.Windows.Media.Color BodyColor { get; set; } = Colors.White;

        /// <summary>
        /// Background of the header cells.
        /// </summary>
        public System.Windows.Media.Color HeaderColor { get; set; } = System.Windows.Media.Color.FromRgb(211, 211, 211);

        public Typeface Typeface { get; set; } = new Typeface(new System.Windows.Media.FontFamily(DEFAULT_FONT_NAME), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

        #endregion

        #region Rows and columns

        public ObservableCollection<OverlayTableRowSettings> RowSettings { get; private set; }
        public ObservableCollection<OverlayTableColSettings> ColSettings { get; private set; }

        #endregion

        /// <summary>
        /// Takes the other table's fonts and colours; with me_allsettings also its placement and
        /// the shown state of the rows and columns both tables have (matched by name), so a copy
        /// taken before editing puts every value back.
        /// </summary>
        public virtual void CopyFrom(OverlayTableSettings other, bool me_allsettings = false)
        {
            if (other == null)
            {
                return;
            }
            FontName = other.FontName;
            FontSize = other.FontSize;
            FontStyle = other.FontStyle;
            FontColor = other.FontColor;
            TableColor = other.TableColor;
            BodyColor = other.BodyColor;
            HeaderColor = other.HeaderColor;
            Typeface = other.Typeface;

            if (!me_allsettings)
            {
                return;
            }
            ViewportIndex = other.ViewportIndex;
            ViewportAlignment = other.ViewportAlignment;
            TableAlignment = other.TableAlignment;
            IsFloatingEnabled = other.IsFloatingEnabled;
            OverlayPositionPercentage = other.OverlayPositionPercentage;

            if (RowSettings.Count == 0 && ColSettings.Count == 0)
            {
                // An empty copy (the snapshot) records the shown state of every row and column.
                foreach (var row in other.RowSettings)
                {
                    RowSettings.Add(new OverlayTableRowSettings(row.Name, row.IsVisible));
                }
                foreach (var col in other.ColSettings)
                {
                    ColSettings.Add(new OverlayTableColSettings(col.Name, col.IsVisible));
                }
                return;
            }
            foreach (var row in RowSettings)
            {
                var otherRow = other.RowSettings.FirstOrDefault(x => x.Name == row.Name);
                if (otherRow != null)
                {
                    row.IsVisible = otherRow.IsVisible;
                }
            }
            foreach (var col in ColSettings)
            {
                var otherCol = other.ColSettings.FirstOrDefault(x => x.Name == col.Name);
                if (otherCol != null)
                {
                    col.IsVisible = otherCol.IsVisible;
                }
            }
        }
    }
}
