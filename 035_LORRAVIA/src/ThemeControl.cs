/*
 * Keeps two parallel sets of lookup tables, one for the default look and one for the dark look,
 * holding brushes, pens, control theme names, icon paths, cursors and a model transparency value,
 * and exposes the active set through the Current* members. InitializeThemes must run first: it
 * builds every table, adds the icon groups chosen by its two flags, and points the Current*
 * members at the default set. ChangeTheme then records the mode, repoints the Current* members and
 * writes theme names, a highlight color and a fixed list of brushes into
 * Application.Current.Resources. The Modify* methods edit one mode's tables in place, and the
 * getters fall back when a key is missing.
 */
using ReportFlow.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.IO;
using System.Windows.Media.Animation;
using LORRAVIA.Helpers;
using Serilog;

namespace LORRAVIA
{
    public static class ThemeControl
    {
        public static bool ThemeChanging { get; set; } = false;
        public static readonly Guid PRESET_DEFAULT_ID = new Guid("AB4223FD-7BC1-4502-A7C1-0874A3E46BA5");
        public static readonly Guid preset_toon_id = new Guid("56B2A452-CE49-4CDE-8B48-4B8D96FB07E3");
        public static readonly Guid preset_sunset_id = new Guid("7F45D508-B6A5-4C93-9506-166BCE66EE53");
        public static readonly Guid preset_water_color_id = new Guid("E8981556-99A0-41AC-9C16-C4E4395197E7");
        public static readonly Guid PRESET_DARK_ID = new Guid("3032CB57-32DA-4F83-B1EA-865329B75E4B");
        /// <summary>
        /// Each value carries a display text and a file label through DescriptionWithFileLabel.
        /// ChangeTheme tests only for DARK_THEME, so any other value, including an out-of-range
        /// cast, selects the default tables there, and the three get*Dictionary helpers likewise
        /// fall back to the default tables for anything outside the two cases.
        /// </summary>
        public enum eThemeModes
        {
            [DescriptionWithFileLabel("Default Theme", "DefaultTheme")]
            DEFAULT_THEME,
            [DescriptionWithFileLabel("Dark Theme", "DarkTheme")]
            DARK_THEME,
        }
        /// <summary>
        /// Active mode, written only by ChangeTheme and read by IsDarkMode and
        /// IsCurrentThemeDefault. It starts at DEFAULT_THEME, which matches InitializeThemes
        /// pointing the Current* members at the default tables; InitializeThemes itself does not
        /// reset this field, so it keeps whatever ChangeTheme last stored.
        /// </summary>
        private static eThemeModes _themeMode = eThemeModes.DEFAULT_THEME;
        // ----------------------------------------------------- //
        // Dictionaries that contain color brushes - these are stored as different
        // values depending on what mode (light / dark) you are using. Call ModifyColorBrushDictionary
        // to modify these values after they have been created
        private static Dictionary<string, SolidColorBrush> DefaultModeColorDictionary;
        /// <summary>
        /// AddToColorBrushDictionaries fills this table and the default one together, and
        /// ModifyColorBrushDictionary only replaces existing entries, so after InitializeThemes
        /// both color tables hold the same set of keys with possibly different brushes.
        /// </summary>
        private static Dictionary<string, SolidColorBrush> DarkModeColorDictionary;
        // Same as above but with pens
        private static Dictionary<string, Pen> DefaultModePenDictionary;
        /// <summary>
        /// AddToPenDictionaries adds a key to both pen tables, but ModifyPenDictionary can insert a
        /// key into one mode only, so the key sets of the two pen tables may differ once it has
        /// been called.
        /// </summary>
        private static Dictionary<string, Pen> DarkModePenDictionary;
        // Stores the styles to use for viewports (i.e. CAD1D)
        private static Dictionary<string, String> DefaultModeThemeNameDictionary;
        /// <summary>
        /// Both theme-name tables receive the same three keys in InitializeThemes; ChangeTheme
        /// reads those keys with the indexer and copies the values into
        /// Application.Current.Resources.
        /// </summary>
        private static Dictionary<string, String> DarkModeThemeNameDictionary;
        // Stores the cursors to use for things like texture mapper
        private static Dictionary<string, Cursor> DefaultModeCursorDictionary;
        /// <summary>
        /// Cursor tables for each mode, filled with Cursor objects loaded from resource streams in
        /// InitializeThemes; when no dark file is named, both tables hold the very same Cursor
        /// object.
        /// </summary>
        private static Dictionary<string, Cursor> DarkModeCursorDictionary;
        // Data kept from D3D9 display info - model transparency
        private static int DefaultModeModelTransparency;
        /// <summary>
        /// InitializeThemes sets the default field to 80 and this one to 30; ChangeTheme copies the
        /// matching value into CurrentModelTransparency.
        /// </summary>
        private static int DarkModeModelTransparency;
        /// <summary>
        /// Holds a copy of one mode's int, not a link to it, so it changes only when
        /// InitializeThemes or ChangeTheme assigns it or when other code writes this public field
        /// directly.
        /// </summary>
        public static int CurrentModelTransparency;
        // ----------------------------------------------------- //
        // Turned out it was neccessary to change the dictionaries
        // to accomodate for changing themes after "freezing" the brushes.
        public static Dictionary<string, String> CurrentModeThemeNameDictionary { get; private set; }
        /// <summary>
        /// Points at DefaultModeColorDictionary or DarkModeColorDictionary itself, not at a copy,
        /// so a ModifyColorBrushDictionary call on the active mode is visible here at once. The
        /// private setter leaves the choice of table to InitializeThemes and ChangeTheme; the pen,
        /// theme-name and cursor properties follow the same rule.
        /// </summary>
        public static Dictionary<string, SolidColorBrush> CurrentModeColorDictionary { get; private set; }
        // Same but with pens
        public static Dictionary<string, Pen> CurrentModePenDictionary { get; private set; }
        // Same but with cursors
        public static Dictionary<string, Cursor> CurrentModeCursorDictionary { get; private set; }
        // ----------------------------------------------------- //
        // Icon changing
        // ----------------------------------------------------- //
        public static Dictionary<string, string> DefaultModeIconDictionary;
        /// <summary>
        /// Icon tables map a key to a resource path string; no image is loaded here, and both
        /// tables get every key through AddToIconDictionaries.
        /// </summary>
        public static Dictionary<string, string> DarkModeIconDictionary;
        /// <summary>
        /// Assigned only in InitializeThemes, and there only when Workspace.iconControl is
        /// non-null; ChangeTheme leaves it unchanged, so it stays null or keeps the default icon
        /// table unless other code assigns it.
        /// </summary>
        public static Dictionary<string, string> CurrentIconDictionary;
        /// <summary>
        /// Registers one key in both icon tables. A null or empty dark path falls back to the
        /// default path, so passing no dark path and passing the default path twice store the same
        /// thing. Example: ("Gear", gear path, "") puts the gear path in both tables.
        /// </summary>
        private static void AddToIconDictionaries(string key, string default_val, string dark_val = "")
        {
            if (string.IsNullOrEmpty(dark_val))
                dark_val = default_val;
            // The default table is written first; Dictionary.Add throws ArgumentException for a
            // key already present, and since both tables always get keys together, a repeated key
            // fails here before the dark table changes. Each key can therefore be registered once
            // per InitializeThemes run.
            DefaultModeIconDictionary.Add(key, default_val);
            DarkModeIconDictionary.Add(key, dark_val);
        }

        /// <summary>
        /// Freezes each brush before storing it. A frozen brush cannot be altered, so one instance
        /// can sit in both tables and be shared by every element that uses it; changing a color
        /// means replacing the entry through ModifyColorBrushDictionary. Predefined Brushes members
        /// are already frozen, which the IsFrozen checks skip over.
        /// </summary>
        private static void AddToColorBrushDictionaries(string key, SolidColorBrush default_val, SolidColorBrush dark_val = null)
        {
            if (!default_val.IsFrozen)
                default_val.Freeze();
            // A null dark brush means the mode has no separate color: the already frozen default
            // instance goes into both tables. Example: LabelBackgroundBrush passes null, so both
            // modes use the same half-transparent black brush object.
            if (dark_val == null)
                dark_val = default_val;
            else if (!dark_val.IsFrozen)
                dark_val.Freeze();
            // Default is written first, so a repeated key throws ArgumentException before either
            // table changes, keeping the two color tables' keys in step.
            DefaultModeColorDictionary.Add(key, default_val);
            DarkModeColorDictionary.Add(key, dark_val);
        }

        /// <summary>
        /// Same pattern as the brush helper, applied to pens. Freezing a pen also freezes the brush
        /// and DashStyle it holds, so a DashStyle shared by two pens is frozen by the first call.
        /// Passing the same pen for both modes, or null for dark, stores one shared frozen instance
        /// in both tables.
        /// </summary>
        public static void AddToPenDictionaries(string key, Pen default_val, Pen dark_val = null)
        {
            if (!default_val.IsFrozen)
                default_val.Freeze();
            if (dark_val == null)
                dark_val = default_val;
            else if (!dark_val.IsFrozen)
                dark_val.Freeze();
            // Default first, then dark: a repeated key throws on the first Add and neither pen
            // table changes.
            DefaultModePenDictionary.Add(key, default_val);
            DarkModePenDictionary.Add(key, dark_val);
        }

        /// <summary>
        /// Replaces a brush in the chosen mode's table only when the key already exists; an unknown
        /// key is ignored without an error. The new brush is stored as given, without the freezing
        /// that AddToColorBrushDictionaries applies. For the active mode CurrentModeColorDictionary
        /// shows the change at once, but Application.Current.Resources receives it only on the next
        /// ChangeTheme, and only for the keys ChangeTheme pushes.
        /// </summary>
        public static void ModifyColorBrushDictionary(eThemeModes mode, string key, SolidColorBrush new_val)
        {
            Dictionary<string, SolidColorBrush> dictionary = getColorBrushDictionary(mode);
            if (dictionary.ContainsKey(key))
                dictionary[key] = new_val;
        }
        /// <summary>
        /// Same replace-only rule for theme names: unknown keys are ignored. A new name reaches
        /// Application.Current.Resources only when ChangeTheme next selects that mode and copies
        /// the three theme-name keys.
        /// </summary>
        public static void ModifyThemeNameDictionary(eThemeModes mode, string key, String new_val)
        {
            Dictionary<string, String> dictionary = getThemeNameDictionary(mode);
            if (dictionary.ContainsKey(key))
                dictionary[key] = new_val;
        }

        /// <summary>
        /// Unlike the brush and theme-name versions, this inserts the key when it is missing, so a
        /// pen can end up in one mode's table and not the other's. The pen is stored without being
        /// frozen.
        /// </summary>
        public static void ModifyPenDictionary(eThemeModes mode, string key, Pen new_val)
        {
            Dictionary<string, Pen> dictionary = getPenDictionary(mode);
            if (dictionary.ContainsKey(key))
                dictionary[key] = new_val;
            else
                dictionary.Add(key, new_val);
        }

        /// <summary>
        /// Writes one pen instance into both pen tables, inserting or replacing in each, so
        /// afterwards the key exists in both modes with the same object regardless of what either
        /// table held before.
        /// </summary>
        public static void ModifyPenInAllDictionaries(string key, Pen new_val)
        {
            Dictionary<string, Pen> dictionary = DefaultModePenDictionary;
            if (dictionary.ContainsKey(key))
                dictionary[key] = new_val;
            else
                dictionary.Add(key, new_val);

            dictionary = DarkModePenDictionary;
            if (dictionary.ContainsKey(key))
                dictionary[key] = new_val;
            else
                dictionary.Add(key, new_val);
        }

        /// <summary>
        /// Maps a mode to its pen table; a value matching neither case falls out of the switch to
        /// the default table, so this never returns the dark table by accident for an unknown mode.
        /// </summary>
        private static Dictionary<string,Pen> getPenDictionary(eThemeModes mode)
        {
            switch (mode)
            {
                case eThemeModes.DEFAULT_THEME:
                    return DefaultModePenDictionary;
                case eThemeModes.DARK_THEME:
                    return DarkModePenDictionary;
            }
            return DefaultModePenDictionary;
        }

        /// <summary>
        /// Same mapping for brush tables, with the default table as the fallback for values outside
        /// the two cases.
        /// </summary>
        private static Dictionary<string, SolidColorBrush> getColorBrushDictionary(eThemeModes mode)
        {
            switch (mode)
            {
                case eThemeModes.DEFAULT_THEME:
                    return DefaultModeColorDictionary;
                case eThemeModes.DARK_THEME:
                    return DarkModeColorDictionary;
            }
            return DefaultModeColorDictionary;
        }

        /// <summary>
        /// Same mapping for theme-name tables, again falling back to the default table.
        /// </summary>
        private static Dictionary<string, String> getThemeNameDictionary(eThemeModes mode)
        {
            switch (mode)
            {
                case eThemeModes.DEFAULT_THEME:
                    return DefaultModeThemeNameDictionary;
                case eThemeModes.DARK_THEME:
                    return DarkModeThemeNameDictionary;
            }
            return DefaultModeThemeNameDictionary;
        }

        /// <summary>
        /// Loads the default cursor from the application resource at cursor_path joined with
        /// filename, and a second cursor only when a dark filename is given; otherwise both tables
        /// receive the same Cursor object. Both loads happen before either Add, so a resource that
        /// cannot be read makes this call throw before any table changes.
        /// </summary>
        private static void AddToCursorDictionaries(string key, string cursor_path, string filename, string dark_filename = "")
        {
            // Path.Combine inserts no separator when cursor_path already ends in '/', so the
            // folder from InitializeThemes plus "pickbox.cur" is simply the folder URI with
            // pickbox.cur appended.
            Cursor default_val = new Cursor(Application.GetResourceStream(new Uri(Path.Combine(cursor_path, filename))).Stream);

            Cursor new_cursor;
            if (string.IsNullOrEmpty(dark_filename)) { new_cursor = default_val; }
            else
            {
                new_cursor = new Cursor(Application.GetResourceStream(new Uri(Path.Combine(cursor_path, dark_filename))).Stream);
            }
            DefaultModeCursorDictionary.Add(key, default_val);
            DarkModeCursorDictionary.Add(key, new_cursor);
        }

        /// <summary>
        /// Builds every table from scratch and selects the default mode; it must run before
        /// ChangeTheme, the Modify* methods or any getter, which all dereference these tables.
        /// Steps run in order: theme names, brushes, pens, shared icons, the icon groups chosen by
        /// the flags, transparency and Current* pointers, then cursors. Because each table is
        /// recreated with new, calling this again discards earlier Modify* edits and points the
        /// Current* members back at the default tables.
        /// </summary>
        public static void InitializeThemes(bool isCad3DApplication = false, bool isCad2DApplication = false)
        {

            // ChangeTheme reads these three keys with the indexer, so each must be present in both
            // theme-name tables or ChangeTheme throws KeyNotFoundException. The Modify* methods
            // can only replace these values, never remove them.
            DefaultModeThemeNameDictionary = new Dictionary<string, String>()
            {
                {"ProgramThemeName", "Office2010Silver" },
                {"ProgramMenuThemeName", "Office2016Colorful" },
                {"ProgramSliderThemeName", "VS2017Light" },
            };

            DarkModeThemeNameDictionary = new Dictionary<string, String>()
            {
                {"ProgramThemeName", "VS2017Dark" },
                {"ProgramMenuThemeName", "VS2017Dark" },
                {"ProgramSliderThemeName", "VS2017Dark" },
            };



            // CREATING COLORS
            DefaultModeColorDictionary = new Dictionary<string, SolidColorBrush>();
            DarkModeColorDictionary = new Dictionary<string, SolidColorBrush>();


            // FromRgb gives alpha 255, so these brushes are opaque. Example: ProgramThemeColor is
            // light grey (240,240,240) by default and (45,45,48) in dark mode. ChangeTheme copies
            // sixteen Program* keys into application resources; ProgramTextLightColor and
            // ProgramAnnotationTableHeaderColor stay only in these tables.
            AddToColorBrushDictionaries("ProgramThemeColor", new SolidColorBrush(Color.FromRgb(240, 240, 240)), new SolidColorBrush(Color.FromRgb(45, 45, 48)));
            AddToColorBrushDictionaries("ProgramTextColor", new SolidColorBrush(Color.FromRgb(20, 20, 20)), new SolidColorBrush(Color.FromRgb(243, 243, 243)));
            // Predefined Brushes values are frozen already, so AddToColorBrushDictionaries stores
            // them without calling Freeze.
            AddToColorBrushDictionaries("ProgramTextLightColor", Brushes.Gray, Brushes.LightGray);
            AddToColorBrushDictionaries("ProgramTextBoxColor", Brushes.White, new SolidColorBrush(Color.FromRgb(51, 51, 55)));
            AddToColorBrushDictionaries("ProgramHeaderColor", (new SolidColorBrush(Color.FromRgb(244, 245, 247))), new SolidColorBrush(Color.FromRgb(32, 32, 32)));
            AddToColorBrushDictionaries("ProgramBorderColor", (new SolidColorBrush(Color.FromRgb(211, 211, 211))), new SolidColorBrush(Color.FromRgb(67, 67, 70)));
            // Both modes get the same grey here, but as two separate brush objects, so replacing
            // one mode's entry later does not touch the other.
            AddToColorBrushDictionaries("ProgramBorderColorTwo", (new SolidColorBrush(Color.FromRgb(106, 106, 106))), new SolidColorBrush(Color.FromRgb(106, 106, 106)));
            // These two colors, (255,250,205) by default and (0,122,204) in dark mode, are the
            // same values ChangeTheme writes as the RFCHighlightColor resource.
            AddToColorBrushDictionaries("ProgramHighlightBoxColor", (new SolidColorBrush(Color.FromRgb(255, 250, 205))), new SolidColorBrush(Color.FromRgb(0, 122, 204)));
            AddToColorBrushDictionaries("ProgramHighlightBoxColorTwo", (new SolidColorBrush(Color.FromRgb(220, 220, 220))), new SolidColorBrush(Color.FromRgb(90, 90, 90)));
            AddToColorBrushDictionaries("ProgramPressedDownColor", (new SolidColorBrush(Color.FromRgb(244, 221, 124))), new SolidColorBrush(Color.FromRgb(0, 103, 172)));
            AddToColorBrushDictionaries("ProgramPressedDownColorTwo", (new SolidColorBrush(Color.FromRgb(251, 211, 163))), new SolidColorBrush(Color.FromRgb(128, 128, 128)));
            AddToColorBrushDictionaries("ProgramHoverColor", (new SolidColorBrush(Color.FromRgb(172, 172, 172))), new SolidColorBrush(Color.FromRgb(160, 160, 160)));
            AddToColorBrushDictionaries("ProgramScrollBarColor", (new SolidColorBrush(Color.FromRgb(192, 192, 192))), new SolidColorBrush(Color.FromRgb(104, 104, 104)));
            AddToColorBrushDictionaries("ProgramStageSelectorColor", (new SolidColorBrush(Color.FromRgb(251, 211, 163))), new SolidColorBrush(Color.FromRgb(0, 122, 204)));

            AddToColorBrushDictionaries("ProgramDialogueBoxColor", (new SolidColorBrush(Color.FromRgb(211, 211, 211))), new SolidColorBrush(Color.FromRgb(83, 83, 90)));
            AddToColorBrushDictionaries("ProgramBlueTextColor", new SolidColorBrush(Color.FromRgb(51, 51, 255)), new SolidColorBrush(Color.FromRgb(0, 150, 200)));
            AddToColorBrushDictionaries("ProgramAnnotationTableHeaderColor", (new SolidColorBrush(Color.FromRgb(211, 211, 211))), new SolidColorBrush(Color.FromRgb(35, 35, 37)));


            // ProgramErrorColor is a pale tint in the default mode and a strong dark red in dark
            // mode; ChangeTheme pushes it with the other Program* keys.
            AddToColorBrushDictionaries("ProgramErrorColor", (new SolidColorBrush(Color.FromRgb(255, 228, 225))), new SolidColorBrush(Color.FromRgb(186, 34, 4)));

            // FromArgb takes alpha first: 240 of 255 leaves the default view-cube face about 94%
            // opaque, while the dark face from FromRgb is fully opaque.
            AddToColorBrushDictionaries("ViewCubeFace", (new SolidColorBrush(Color.FromArgb(240, 77, 77, 77))), new SolidColorBrush(Color.FromRgb(245, 245, 245)));
            AddToColorBrushDictionaries("ViewCubeText", Brushes.White, Brushes.Black);
            // FromArgb with alpha 255, as in the dark value here, gives the same opaque color
            // FromRgb would.
            AddToColorBrushDictionaries("ViewCubeHighlight", (new SolidColorBrush(Color.FromRgb(255, 69, 0))), new SolidColorBrush(Color.FromArgb(255, 120, 180, 225)));
            AddToColorBrushDictionaries("ViewCubeRingText", Brushes.Black, new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)));
            AddToColorBrushDictionaries("ViewCubeEdges", Brushes.Black, Brushes.Black);

            // Default arrows use pure red, green and blue; the dark versions raise the other two
            // channels to 45, e.g. (255,45,45) for X, which lightens them against a dark
            // background.
            AddToColorBrushDictionaries("CoordinateArrowX", (new SolidColorBrush(Color.FromRgb(255, 0, 0))), new SolidColorBrush(Color.FromArgb(255, 255, 45, 45)));
            AddToColorBrushDictionaries("CoordinateArrowY", (new SolidColorBrush(Color.FromRgb(0, 128, 0))), new SolidColorBrush(Color.FromArgb(255, 45, 255, 45)));
            AddToColorBrushDictionaries("CoordinateArrowZ", (new SolidColorBrush(Color.FromRgb(0, 0, 255))), new SolidColorBrush(Color.FromArgb(255, 45, 45, 255)));

            AddToColorBrushDictionaries("CursorTextColor", Brushes.Black, Brushes.White);

            AddToColorBrushDictionaries("MeshLinesColor", Brushes.Black, Brushes.White);

            // From here on the keys are not pushed by ChangeTheme; code reads them through
            // CurrentModeColorDictionary or GetViewportColor, which converts the brush color to a
            // System.Drawing.Color.
            AddToColorBrushDictionaries("ViewportBackgroundColor", Brushes.White, new SolidColorBrush(Color.FromArgb(255, 51, 51, 51)));

            AddToColorBrushDictionaries("NodeElementColor", Brushes.Black, Brushes.White);

            AddToColorBrushDictionaries("NodeTextColor", Brushes.Black, Brushes.White);

            // Both values are translucent: alpha 65 of 255 is about 25% opaque grey by default,
            // and 75 of 255 is about 29% opaque white in dark mode.
            AddToColorBrushDictionaries("ConstructionMaterialColor", (new SolidColorBrush(Color.FromArgb(65, 125, 125, 125))), new SolidColorBrush(Color.FromArgb(75, 255, 255, 255)));

            AddToColorBrushDictionaries("GeneralLineColor", Brushes.White, Brushes.Black);

            AddToColorBrushDictionaries("ViewportRulers", Brushes.White, Brushes.Black);
            AddToColorBrushDictionaries("PolylineVertexBrush", Brushes.White, Brushes.Black);

            // Alpha 128 of 255 makes these about half transparent; the null dark argument stores
            // the same frozen brush for both modes.
            AddToColorBrushDictionaries("LabelBackgroundBrush", (new SolidColorBrush(Color.FromArgb(128, 0, 0, 0))), null);
            AddToColorBrushDictionaries("SelectedLabelBrush", (new SolidColorBrush(Color.FromArgb(128, 255, 0, 0))), null);

            // CREATING PENS
            Pen selection_pen = new Pen(Brushes.Red, 1);
            // DashStyles.Dash is a predefined frozen dash pattern, so pens using it need no
            // DashStyle of their own.
            selection_pen.DashStyle = DashStyles.Dash;
            // Snap pens are red by default and green in dark mode, and both take the custom dash
            // pattern defined next.
            Pen snap_pen = new Pen(Brushes.Red, 1);
            Pen snap_pen_dark = new Pen(Brushes.Green, 1);
            // Dash lengths scale with pen thickness: with thickness 1 this draws 2 units on and 5
            // off, starting at offset 0. Both snap pens hold this one DashStyle object; freezing
            // the first pen in AddToPenDictionaries freezes it too, and the second pen can still
            // hold it since nothing writes to it.
            DashStyle ds_construction_lines_dashes = new DashStyle(new List<double> { 2, 5 }, 0);
            snap_pen.DashStyle = ds_construction_lines_dashes;
            snap_pen_dark.DashStyle = ds_construction_lines_dashes;
            // Blue dashed pen used below for BlueHighlight in both modes.
            Pen highlight_pen = new Pen(Brushes.Blue, 1);
            highlight_pen.DashStyle = DashStyles.Dash;
            // Green dashed pen used below for PreviewLinePen in both modes.
            Pen snap_point_entity_highlight_pen = new Pen(Brushes.Green, 1);
            snap_point_entity_highlight_pen.DashStyle = DashStyles.Dash;
            // Light grey dashed pen, stored as GreyDashPen for both modes.
            Pen GreyDashPen = new Pen(Brushes.LightGray, 1);
            GreyDashPen.DashStyle = DashStyles.Dash;


            // Fresh pen tables; as with the brush tables, each key below is added to both modes
            // together.
            DefaultModePenDictionary = new Dictionary<string, Pen>();
            DarkModePenDictionary = new Dictionary<string, Pen>();
            // Plain pens swap black and white between modes; the number is the pen thickness, 1
            // here.
            AddToPenDictionaries("ViewportRulers", new Pen(Brushes.Black, 1), new Pen(Brushes.White, 1));
            AddToPenDictionaries("PolylineVertices", new Pen(Brushes.Black, 1), new Pen(Brushes.White, 1));
            // The key comes from CAD2D_SELECTION_HIGHLIGHT_PEN, declared at the end of the class.
            // Static field initializers run before any static field is first read, so the field
            // already holds "SelectionHighlightPen" when this line uses it. Passing the same pen
            // twice stores one shared frozen instance.
            AddToPenDictionaries(CAD2D_SELECTION_HIGHLIGHT_PEN, selection_pen, selection_pen);
            // Grid pens are twice as thick as the other plain pens, thickness 2 in both modes.
            AddToPenDictionaries("ViewportGrid", new Pen(Brushes.Black, 2), new Pen(Brushes.White, 2));
            AddToPenDictionaries("SnapPointEntity", new Pen(Brushes.Black, 1), new Pen(Brushes.White, 1));
            // Highlight color switches from red to green between modes, matching the snap pens'
            // colors.
            AddToPenDictionaries("SnapPointEntityHighlight", new Pen(Brushes.Red, 1), new Pen(Brushes.Green, 1));
            // Separate pens per mode that share one frozen DashStyle, so only their brush differs.
            AddToPenDictionaries("ConstructionLinesEntityDashes", snap_pen, snap_pen_dark);
            AddToPenDictionaries("ConstructionLinesEntityMarkers", new Pen(Brushes.Black, 1), new Pen(Brushes.White, 1));
            // Same pen object for both modes; it is frozen once, on the default side, and the dark
            // side skips Freeze because IsFrozen is already true.
            AddToPenDictionaries("BlueHighlight", highlight_pen, highlight_pen);
            AddToPenDictionaries("PreviewLinePen", snap_point_entity_highlight_pen, snap_point_entity_highlight_pen);
            // No dark pen is given, so the 2-thick red pen is stored for both modes.
            AddToPenDictionaries("ErrorPen", new Pen(Brushes.Red, 2), null);
            // One pen for both modes, frozen by this call along with its predefined dash style.
            AddToPenDictionaries("GreyDashPen", GreyDashPen, GreyDashPen);



            // WE DO NOT USE SYSTEMICONS!!

            DefaultModeIconDictionary = new Dictionary<string, string>();
            // Icon tables are rebuilt on each InitializeThemes call; every key below reaches both
            // through AddToIconDictionaries.
            DarkModeIconDictionary = new Dictionary<string, string>();

            // An empty dark path makes the dark table reuse the default path, the same as spelling
            // the default path twice as the next lines do.
            AddToIconDictionaries("Null", "/ScientificComputing;component/Icons/null.ico", "");
            // Passing the same path for both modes gives the same result as leaving the dark path
            // empty.
            AddToIconDictionaries("Cancel", "/ScientificComputing;component/Icons/delete.ico", "/ScientificComputing;component/Icons/delete.ico");
            AddToIconDictionaries("Done", "/ScientificComputing;component/Icons/check_mark.ico", "/ScientificComputing;component/Icons/check_mark.ico");
            AddToIconDictionaries("LoadedStatusButton_Unloaded", "/ScientificComputing;component/Icons/loaded_status_button/unloaded.ico", "");
            AddToIconDictionaries("LoadedStatusButton_Loaded", "/ScientificComputing;component/Icons/loaded_status_button/loaded.ico", "");
            AddToIconDictionaries("LoadedStatusButton_Caution", "/ScientificComputing;component/Icons/loaded_status_button/caution.ico", "");
            AddToIconDictionaries("LoadedStatusButton_Loading", "/ScientificComputing;component/Icons/loaded_status_button/loading.ico", "");
            // Where a dark variant exists, its file sits in a darktheme subfolder next to the
            // default file, and only the path string differs between the two tables.
            AddToIconDictionaries("PlotHyd", "/ScientificComputing;component/Icons/plot_hyd.ico", "/ScientificComputing;component/Icons/darktheme/plot_hyd.ico");
            AddToIconDictionaries("LockBW", "/ScientificComputing;component/Icons/lock_bw.ico", "/ScientificComputing;component/Icons/darktheme/lock_bw.ico");
            AddToIconDictionaries("MagGlass", "/ScientificComputing;component/Icons/mag_glass.ico", "/ScientificComputing;component/Icons/darktheme/mag_glass.ico");
            AddToIconDictionaries("MagGlassCheck", "/ScientificComputing;component/Icons/mag_glass_check.ico", "/ScientificComputing;component/Icons/darktheme/mag_glass_check.ico");
            AddToIconDictionaries("SelectAll", "/ScientificComputing;component/Icons/select_all.ico", "/ScientificComputing;component/Icons/darktheme/select_all.ico");
            AddToIconDictionaries("Selection", "/ScientificComputing;component/Icons/selection.ico", "/ScientificComputing;component/Icons/darktheme/selection.ico");
            AddToIconDictionaries("SelectionChecked", "/ScientificComputing;component/Icons/selection_checked.ico", "/ScientificComputing;component/Icons/darktheme/selection_checked.ico");
            AddToIconDictionaries("Gripper", "/ScientificComputing;component/Icons/gripper.ico", "/ScientificComputing;component/Icons/darktheme/gripper.ico");
            AddToIconDictionaries("AppendRow", "/ScientificComputing;component/Icons/append_row.ico", "/ScientificComputing;component/Icons/darktheme/append_row.ico");
            AddToIconDictionaries("CollapseAll", "/ScientificComputing;component/Icons/collapse_all.ico", "/ScientificComputing;component/Icons/darktheme/collapse_all.ico");
            AddToIconDictionaries("CopyMultiple", "/ScientificComputing;component/Icons/copy_multiple.ico", "/ScientificComputing;component/Icons/darktheme/copy_multiple.ico");
            AddToIconDictionaries("DialogSelectAll", "/ScientificComputing;component/Icons/dialog_select_all.ico", "/ScientificComputing;component/Icons/darktheme/dialog_select_all.ico");
            AddToIconDictionaries("DialogDeselectAll", "/ScientificComputing;component/Icons/dialog_deselect_all.ico", "/ScientificComputing;component/Icons/darktheme/dialog_deselect_all.ico");
            AddToIconDictionaries("Decimals", "/ScientificComputing;component/Icons/decimals.ico", "/ScientificComputing;component/Icons/darktheme/decimals.ico");
            AddToIconDictionaries("ExpandAll", "/ScientificComputing;component/Icons/expand_all.ico", "/ScientificComputing;component/Icons/darktheme/expand_all.ico");
            AddToIconDictionaries("ExportIcon", "/ScientificComputing;component/Icons/export.ico", "/ScientificComputing;component/Icons/darktheme/export.ico");
            AddToIconDictionaries("Garbage", "/ScientificComputing;component/Icons/garbage.ico", "/ScientificComputing;component/Icons/darktheme/garbage.ico");
            AddToIconDictionaries("GarbageBlue", "/ScientificComputing;component/Icons/garbage_blue.ico", "/ScientificComputing;component/Icons/darktheme/garbage_blue.ico");
            AddToIconDictionaries("Help", "/ScientificComputing;component/Icons/help.ico", "/ScientificComputing;component/Icons/darktheme/help.ico");
            AddToIconDictionaries("HamburgerMenu", "/ScientificComputing;component/Icons/hamburger_menu.ico", "/ScientificComputing;component/Icons/darktheme/hamburger_menu.ico");
            AddToIconDictionaries("Information", "/ScientificComputing;component/Icons/information.ico", "/ScientificComputing;component/Icons/darktheme/information.ico");
            AddToIconDictionaries("InsertRow", "/ScientificComputing;component/Icons/insert_row.ico", "/ScientificComputing;component/Icons/darktheme/insert_row.ico");
            AddToIconDictionaries("InsertRowAfter", "/ScientificComputing;component/Icons/insert_row_after.ico", "/ScientificComputing;component/Icons/darktheme/insert_row_after.ico");
            AddToIconDictionaries("InsertRowBefore", "/ScientificComputing;component/Icons/insert_row_before.ico", "/ScientificComputing;component/Icons/darktheme/insert_row_before.ico");
            AddToIconDictionaries("ImportIcon", "/ScientificComputing;component/Icons/import.ico", "/ScientificComputing;component/Icons/darktheme/import.ico");
            AddToIconDictionaries("Pencil", "/ScientificComputing;component/Icons/pencil.ico", "/ScientificComputing;component/Icons/darktheme/pencil.ico");
            AddToIconDictionaries("Redo", "/ScientificComputing;component/Icons/redo.ico", "/ScientificComputing;component/Icons/darktheme/redo.ico");
            AddToIconDictionaries("Refresh", "/ScientificComputing;component/Icons/refresh.ico", "/ScientificComputing;component/Icons/darktheme/refresh.ico");
            AddToIconDictionaries("Repair", "/ScientificComputing;component/Icons/repair.ico", "/ScientificComputing;component/Icons/darktheme/repair.ico");
            AddToIconDictionaries("TechnicalSupport", "/ScientificComputing;component/Icons/technical_support.ico", "/ScientificComputing;component/Icons/darktheme/technical_support.ico");
            AddToIconDictionaries("Theme", "/ScientificComputing;component/Icons/theme.ico", "/ScientificComputing;component/Icons/darktheme/theme.ico");
            AddToIconDictionaries("Undo", "/ScientificComputing;component/Icons/undo.ico", "/ScientificComputing;component/Icons/darktheme/undo.ico");
            AddToIconDictionaries("UserData", "/ScientificComputing;component/Icons/user_data.ico", "/ScientificComputing;component/Icons/darktheme/user_data.ico");
            // Dialog icons follow the same rule one folder deeper, with darktheme inside the
            // dialog folder; DialogClick's dark file also carries a _dark suffix.
            AddToIconDictionaries("DialogAdd", "/ScientificComputing;component/Icons/dialog/dialog_add.ico", "/ScientificComputing;component/Icons/dialog/darktheme/dialog_add.ico");
            AddToIconDictionaries("DialogClick", "/ScientificComputing;component/Icons/dialog/click_select.ico", "/ScientificComputing;component/Icons/dialog/darktheme/click_select_dark.ico");
            AddToIconDictionaries("DialogCopy", "/ScientificComputing;component/Icons/dialog/dialog_copy.ico", "/ScientificComputing;component/Icons/dialog/darktheme/dialog_copy.ico");
            AddToIconDictionaries("DialogDelete", "/ScientificComputing;component/Icons/dialog/dialog_delete.ico", "/ScientificComputing;component/Icons/dialog/darktheme/dialog_delete.ico");
            AddToIconDictionaries("DialogFilter", "/ScientificComputing;component/Icons/dialog/dialog_filter.ico", "/ScientificComputing;component/Icons/dialog/darktheme/dialog_filter.ico");
            AddToIconDictionaries("DialogFilterBlack", "/ScientificComputing;component/Icons/dialog/dialog_filter_black.ico", "/ScientificComputing;component/Icons/dialog/darktheme/dialog_filter_black.ico");
            // File icons keep their own darktheme subfolder under the file folder.
            AddToIconDictionaries("DocGear", "/ScientificComputing;component/Icons/file/doc_gear.ico", "/ScientificComputing;component/Icons/file/darktheme/doc_gear.ico");
            AddToIconDictionaries("FilterSlider", "/ScientificComputing;component/Icons/dialog/filter_slider.ico", "/ScientificComputing;component/Icons/dialog/darktheme/filter_slider.ico");
            AddToIconDictionaries("Open", "/ScientificComputing;component/Icons/file/open.ico", "/ScientificComputing;component/Icons/file/darktheme/open.ico");
            AddToIconDictionaries("Print", "/ScientificComputing;component/Icons/file/print.ico", "/ScientificComputing;component/Icons/file/darktheme/print.ico");
            AddToIconDictionaries("Save", "/ScientificComputing;component/Icons/file/save.ico", "/ScientificComputing;component/Icons/file/darktheme/save.ico");
            AddToIconDictionaries("SaveAs", "/ScientificComputing;component/Icons/file/save_as.ico", "/ScientificComputing;component/Icons/file/darktheme/save_as.ico");
            AddToIconDictionaries("DisplayOptionsGeneral", "/ScientificComputing;component/Icons/display_options.ico", "/ScientificComputing;component/Icons/display_options.ico");
            AddToIconDictionaries("ReportGenerator", "/ScientificComputing;component/Icons/info_viewer.ico", "/ScientificComputing;component/Icons/info_viewer.ico");
            // Groundwater icons use a darktheme subfolder under their own folder, like the other
            // groups.
            AddToIconDictionaries("AddWaterSurface", "/ScientificComputing;component/Icons/Groundwater/add_water_surface.ico", "/ScientificComputing;component/Icons/Groundwater/darktheme/add_water_surface.ico");
            AddToIconDictionaries("AddWaterSurfaceByLocation", "/ScientificComputing;component/Icons/Groundwater/add_water_surface_by_locations.ico", "/ScientificComputing;component/Icons/Groundwater/darktheme/add_water_surface_by_locations.ico");
            AddToIconDictionaries("XZCountourPlane", "/ScientificComputing;component/Icons/results/XZ_contour_plane.ico", "/ScientificComputing;component/Icons/results/darktheme/XZ_contour_plane.ico");
            AddToIconDictionaries("XYCountourPlane", "/ScientificComputing;component/Icons/results/XY_contour_plane.ico", "/ScientificComputing;component/Icons/results/darktheme/XY_contour_plane.ico");
            AddToIconDictionaries("YZCountourPlane", "/ScientificComputing;component/Icons/results/YZ_contour_plane.ico", "/ScientificComputing;component/Icons/results/darktheme/YZ_contour_plane.ico");
            // DisplayOptions and DisplayOptionsGeneral resolve to the same file in both modes: one
            // passes an empty dark path, the other repeats the default path.
            AddToIconDictionaries("DisplayOptions", "/ScientificComputing;component/Icons/display_options.ico", "");
            AddToIconDictionaries("Gear", "/ScientificComputing;component/Icons/gear.ico", "");

            // Each letter icon has its own dark variant in the shared darktheme folder; the keys
            // are plain strings and may contain characters such as an apostrophe.
            AddToIconDictionaries("GammaLetterA", "/ScientificComputing;component/Icons/gamma_letter_a.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_a.ico");
            AddToIconDictionaries("GammaLetterC'", "/ScientificComputing;component/Icons/gamma_letter_c'.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_c'.ico");
            AddToIconDictionaries("GammaLetterC", "/ScientificComputing;component/Icons/gamma_letter_c.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_c.ico");
            AddToIconDictionaries("GammaLetterCu", "/ScientificComputing;component/Icons/gamma_letter_cu.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_cu.ico");
            AddToIconDictionaries("GammaLetterQ", "/ScientificComputing;component/Icons/gamma_letter_ǫ.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_ǫ.ico");
            AddToIconDictionaries("GammaLetterTheta", "/ScientificComputing;component/Icons/gamma_letter_ø.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_ø.ico");
            AddToIconDictionaries("GammaLetterRe", "/ScientificComputing;component/Icons/gamma_letter_R;e.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_R;e.ico");
            AddToIconDictionaries("GammaLetterY", "/ScientificComputing;component/Icons/gamma_letter_y.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_y.ico");
            AddToIconDictionaries("GammaLetterG", "/ScientificComputing;component/Icons/gamma_letter_G.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_G.ico");
            AddToIconDictionaries("FLetterF", "/ScientificComputing;component/Icons/f_letter_f.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_f.ico");
            AddToIconDictionaries("FLetterFs", "/ScientificComputing;component/Icons/f_letter_fs.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_fs.ico");
            AddToIconDictionaries("FLetterM", "/ScientificComputing;component/Icons/f_letter_m.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_m.ico");
            AddToIconDictionaries("FLetterMs", "/ScientificComputing;component/Icons/f_letter_ms.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_ms.ico");
            AddToIconDictionaries("FLetterQ", "/ScientificComputing;component/Icons/f_letter_q.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_q.ico");
            AddToIconDictionaries("FLetterS", "/ScientificComputing;component/Icons/f_letter_s.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_s.ico");
            AddToIconDictionaries("ChiLetter", "/ScientificComputing;component/Icons/chi_letter.ico", "/ScientificComputing;component/Icons/darktheme/chi_letter.ico");






            // Keys registered only when isCad3DApplication is true. ZoomAll, InvisibleBlue,
            // InvisibleDark, VisibleBlue and VisibleDark are also registered by the
            // isCad2DApplication block, and Dictionary.Add rejects a repeat, so calling this with
            // both flags true throws ArgumentException at the second ZoomAll registration.
            if (isCad3DApplication)
            {
                // Some paths in this block begin with a different root instead of the shared icon
                // folder; the dark path follows the same darktheme subfolder rule.
                AddToIconDictionaries("EX3SectionCut", "/Examine3/Icons/ViewCrossSection.ico", "/Examine3/Icons/darktheme/ViewCrossSection.ico");
                AddToIconDictionaries("EX3Tunnel", "/Examine3/Icons/excavation/tunnel.ico", "/Examine3/Icons/excavation/darktheme/tunnel.ico");

                AddToIconDictionaries("InterfaceAboveAdd", "/RS3/Icons/supports/interface_above_add.ico", "/RS3/Icons/supports/darktheme/interface_above_add.ico");
                AddToIconDictionaries("InterfaceAboveAddBlue", "/RS3/Icons/supports/interface_above_add_blue.ico", "/RS3/Icons/supports/darktheme/interface_above_add_blue.ico");
                AddToIconDictionaries("InterfaceBelowAdd", "/RS3/Icons/supports/interface_below_add.ico", "/RS3/Icons/supports/darktheme/interface_below_add.ico");
                AddToIconDictionaries("InterfaceBelowAddBlue", "/RS3/Icons/supports/interface_below_add_blue.ico", "/RS3/Icons/supports/darktheme/interface_below_add_blue.ico");
                AddToIconDictionaries("RS3Tunnel", "/RS3/Icons/excavation/tunnel.ico", "/RS3/Icons/excavation/darktheme/tunnel.ico");
                // These tunnel icons repeat the default path for dark mode, so both tables store
                // the same file.
                AddToIconDictionaries("RS3TunnelShapes", "/RS3/Icons/Tunnel/tunnel-shapes.ico", "/RS3/Icons/Tunnel/tunnel-shapes.ico");
                AddToIconDictionaries("RS3TunnelDesigner", "/RS3/Icons/Tunnel/tunnel designer.ico", "/RS3/Icons/Tunnel/tunnel designer.ico");
                AddToIconDictionaries("RS3TunnelAdd", "/RS3/Icons/Tunnel/tunnel_add.ico", "/RS3/Icons/Tunnel/tunnel_add.ico");
                AddToIconDictionaries("RS3TunnelDelete", "/RS3/Icons/Tunnel/tunnel_delete.ico", "/RS3/Icons/Tunnel/tunnel_delete.ico");
                AddToIconDictionaries("RS3SectionCut", "/RS3/Icons/ViewCrossSection.ico", "/RS3/Icons/darktheme/ViewCrossSection.ico");
                AddToIconDictionaries("RS2SectionCreator", "/RS3/Icons/rs2_section_creator.ico", "/RS3/Icons/darktheme/rs2_section_creator.ico");
                AddToIconDictionaries("AddRestraint", "/RS3/Icons/displacements/add_restraint.ico", "/RS3/Icons/displacements/darktheme/add_restraint.ico");
                // Slope-limit icons use a third root; AddSlopeLimitArbitrary and the two lines
                // after it repeat the default file for dark mode.
                AddToIconDictionaries("AddSlopeLimitSurface", "/Slide3/Icons/add_slope_limit_surface.ico", "/Slide3/Icons/darktheme/add_slope_limit_surface.ico");
                AddToIconDictionaries("AddSlopeLimitVolume", "/Slide3/Icons/add_slope_limit_volume.ico", "/Slide3/Icons/darktheme/add_slope_limit_volume.ico");
                AddToIconDictionaries("AddSlopeLimitArbitrary", "/Slide3/Icons/add_slope_limit_arbitrary.ico", "/Slide3/Icons/add_slope_limit_arbitrary.ico");
                AddToIconDictionaries("BoltForces", "/Slide3/Icons/supports/ShowHideBoltForceDia.ico", "/Slide3/Icons/supports/ShowHideBoltForceDia.ico");
                AddToIconDictionaries("Results", "/Slide3/Icons/results/surfaces_all.ico", "/Slide3/Icons/results/surfaces_all.ico");
                AddToIconDictionaries("ResultsData", "/Examine3/Icons/results/results_data.ico", "/Examine3/Icons/darktheme/results/results_data.ico");

                // GetIconPath only joins two strings, so the folder must end with "/". For
                // example, the folder plus "zoom_all.ico" gives
                // "/ScientificComputing;component/Icons/zoom_all.ico".
                string icon_main_folder = "/ScientificComputing;component/Icons/";
                // From here most paths are built with GetIconPath; the dark argument adds a
                // darktheme/ segment, so the dark ZoomAll path is the folder followed by
                // "darktheme/zoom_all.ico".
                AddToIconDictionaries("ZoomAll", GetIconPath(icon_main_folder, "zoom_all.ico"), GetIconPath(icon_main_folder, "darktheme/zoom_all.ico"));
                // Nested folders put darktheme inside the subfolder, e.g.
                // "geometry/darktheme/reorient.ico" joined onto the shared icon folder.
                AddToIconDictionaries("Reorient", GetIconPath(icon_main_folder, "geometry/reorient.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/reorient.ico"));
                AddToIconDictionaries("ToOrigin", GetIconPath(icon_main_folder, "geometry/toorigin.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/toorigin.ico"));
                AddToIconDictionaries("InvisibleBlue", GetIconPath(icon_main_folder, "invisible_blue.ico"), GetIconPath(icon_main_folder, "darktheme/invisible_blue.ico"));
                AddToIconDictionaries("InvisibleDark", GetIconPath(icon_main_folder, "invisible_dark.ico"), GetIconPath(icon_main_folder, "darktheme/invisible_dark.ico"));
                AddToIconDictionaries("VisibleBlue", GetIconPath(icon_main_folder, "visible_blue.ico"), GetIconPath(icon_main_folder, "darktheme/visible_blue.ico"));
                AddToIconDictionaries("VisibleDark", GetIconPath(icon_main_folder, "visible_dark.ico"), GetIconPath(icon_main_folder, "darktheme/visible_dark.ico"));
                AddToIconDictionaries("NaturalFrequency", GetIconPath(icon_main_folder, "dynamic/natural_freq.ico"), GetIconPath(icon_main_folder, "dynamic/darktheme/natural_freq.ico"));
                AddToIconDictionaries("AnnotateMeasureAngle", GetIconPath(icon_main_folder, "Entities/annotate_measure_angle.ico"), GetIconPath(icon_main_folder, "Entities/darktheme/annotate_measure_angle.ico"));
                AddToIconDictionaries("Borehole", GetIconPath(icon_main_folder, "Entities/borehole.ico"), GetIconPath(icon_main_folder, "Entities/darktheme/borehole.ico"));
                AddToIconDictionaries("Construction", GetIconPath(icon_main_folder, "Entities/construction.ico"), GetIconPath(icon_main_folder, "Entities/darktheme/construction.ico"));
                AddToIconDictionaries("DischargeSection", GetIconPath(icon_main_folder, "Entities/discharge_section.ico"), GetIconPath(icon_main_folder, "Entities/darktheme/discharge_section.ico"));
                AddToIconDictionaries("Shovel", GetIconPath(icon_main_folder, "Entities/shovel.ico"), GetIconPath(icon_main_folder, "Entities/darktheme/shovel.ico"));
                AddToIconDictionaries("Terrain", GetIconPath(icon_main_folder, "Entities/terrain.ico"), GetIconPath(icon_main_folder, "Entities/darktheme/terrain.ico"));
                AddToIconDictionaries("ToolArrow", GetIconPath(icon_main_folder, "Entities/tool_arrow.ico"), GetIconPath(icon_main_folder, "Entities/darktheme/tool_arrow.ico"));
                AddToIconDictionaries("ToolLineSegment", GetIconPath(icon_main_folder, "Entities/tool_line_segment.ico"), GetIconPath(icon_main_folder, "Entities/darktheme/tool_line_segment.ico"));
                AddToIconDictionaries("3DBooleanTools", GetIconPath(icon_main_folder, "geometry/3D_boolean_tools.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/3D_boolean_tools.ico"));
                AddToIconDictionaries("AddSurfaceFromExistingContours", GetIconPath(icon_main_folder, "geometry/add_surface_from_existing_contours.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/3D_boolean_tools.ico"));
                AddToIconDictionaries("AddSurfaceFromExistingPoints", GetIconPath(icon_main_folder, "geometry/add_surface_from_existing_points.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/add_surface_from_existing_points.ico"));
                AddToIconDictionaries("AddSurfaceFromPoints", GetIconPath(icon_main_folder, "geometry/add_surface_from_points.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/add_surface_from_points.ico"));
                AddToIconDictionaries("AddSurfaceFromSelectedFaces", GetIconPath(icon_main_folder, "geometry/add_surface_from_selected_faces.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/add_surface_from_selected_faces.ico"));
                AddToIconDictionaries("ClearExternal", GetIconPath(icon_main_folder, "geometry/clear_external.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/clear_external.ico"));
                AddToIconDictionaries("CreateExternal", GetIconPath(icon_main_folder, "geometry/create_external.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/create_external.ico"));
                AddToIconDictionaries("CollapseSmallVolumes", GetIconPath(icon_main_folder, "geometry/collapse_small_volumes.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/collapse_small_volumes.ico"));
                AddToIconDictionaries("ConvexHull", GetIconPath(icon_main_folder, "geometry/convex_hull.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/convex_hull.ico"));
                AddToIconDictionaries("CreateVolumes", GetIconPath(icon_main_folder, "geometry/create_volumes.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/create_volumes.ico"));
                AddToIconDictionaries("Cutsplit", GetIconPath(icon_main_folder, "geometry/cutsplit.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/cutsplit.ico"));
                AddToIconDictionaries("DarkenGeology", GetIconPath(icon_main_folder, "geometry/darken_geology.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/darken_geology.ico"));
                AddToIconDictionaries("DivideAll", GetIconPath(icon_main_folder, "geometry/divide_all.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/divide_all.ico"));
                AddToIconDictionaries("ExtractBoundingCurve", GetIconPath(icon_main_folder, "geometry/extract_bounding_curve.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/extract_bounding_curve.ico"));
                AddToIconDictionaries("Extrude", GetIconPath(icon_main_folder, "geometry/extrude.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/extrude.ico"));
                AddToIconDictionaries("HideExcavGeom", GetIconPath(icon_main_folder, "geometry/hide_excav_geom.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/hide_excav_geom.ico"));
                AddToIconDictionaries("HideConstructGeom", GetIconPath(icon_main_folder, "geometry/hide_construct_geom.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/hide_construct_geom.ico"));
                AddToIconDictionaries("ImportSurface", GetIconPath(icon_main_folder, "geometry/import_surface.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/import_surface.ico"));
                AddToIconDictionaries("ImportSurfaceTable", GetIconPath(icon_main_folder, "geometry/import_surface_table.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/import_surface_table.ico"));
                // These two are written out in full rather than built with GetIconPath, and each
                // uses one file for both modes.
                AddToIconDictionaries("Import3VG", "/ScientificComputing;component/Icons/geometry/import_3VG.ico", "/ScientificComputing;component/Icons/geometry/import_3VG.ico");
                AddToIconDictionaries("ImportReutech", "/ScientificComputing;component/Icons/geometry/import_Reutech.ico", "/ScientificComputing;component/Icons/geometry/import_Reutech.ico");
                AddToIconDictionaries("ImportGroundProbe", GetIconPath(icon_main_folder, "geometry/importgroundprobe.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/importgroundprobe.ico"));
                // Same file for both modes, built with GetIconPath.
                AddToIconDictionaries("ImportMilarex", GetIconPath(icon_main_folder, "geometry/Import_milarex.ico"), GetIconPath(icon_main_folder, "geometry/Import_milarex.ico"));
                AddToIconDictionaries("ImportPointCloudData", GetIconPath(icon_main_folder, "geometry/importpointclouddata.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/importpointclouddata.ico"));
                AddToIconDictionaries("Loft", GetIconPath(icon_main_folder, "geometry/loft.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/loft.ico"));
                AddToIconDictionaries("Move", GetIconPath(icon_main_folder, "geometry/move.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/move.ico"));
                AddToIconDictionaries("MergeSurfaces", GetIconPath(icon_main_folder, "geometry/merge_surfaces.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/merge_surfaces.ico"));
                AddToIconDictionaries("PolylineArc", GetIconPath(icon_main_folder, "geometry/arc.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/arc.ico"));
                AddToIconDictionaries("PolylineBezier", GetIconPath(icon_main_folder, "geometry/bezier.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/bezier.ico"));
                AddToIconDictionaries("PolylineCircle", GetIconPath(icon_main_folder, "geometry/circle.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/circle.ico"));
                AddToIconDictionaries("PolylineDraw", GetIconPath(icon_main_folder, "geometry/polyline_draw.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/polyline_draw.ico"));
                AddToIconDictionaries("PolylineDrawTools", GetIconPath(icon_main_folder, "geometry/polyline_draw_tools.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/polyline_draw_tools.ico"));
                AddToIconDictionaries("PrimitivePlane", GetIconPath(icon_main_folder, "geometry/primitive_plane.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/primitive_plane.ico"));
                AddToIconDictionaries("PrimitiveBall", GetIconPath(icon_main_folder, "geometry/primitive3D_ball.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/primitive3D_ball.ico"));
                AddToIconDictionaries("PrimitiveCone", GetIconPath(icon_main_folder, "geometry/primitive3D_cone.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/primitive3D_cone.ico"));
                AddToIconDictionaries("PrimitiveCube", GetIconPath(icon_main_folder, "geometry/primitive3D_cube.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/primitive3D_cube.ico"));
                AddToIconDictionaries("PrimitiveCylinder", GetIconPath(icon_main_folder, "geometry/primitive3D_cylinder.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/primitive3D_cylinder.ico"));
                AddToIconDictionaries("PolylineEllipsoid", GetIconPath(icon_main_folder, "geometry/ellipsoid.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/ellipsoid.ico"));
                AddToIconDictionaries("Remesh", GetIconPath(icon_main_folder, "geometry/remesh.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/remesh.ico"));
                AddToIconDictionaries("Revolve", GetIconPath(icon_main_folder, "geometry/revolve.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/revolve.ico"));
                AddToIconDictionaries("Rotate", GetIconPath(icon_main_folder, "geometry/rotate.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/rotate.ico"));
                AddToIconDictionaries("Segmenter", GetIconPath(icon_main_folder, "geometry/segmenter.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/segmenter.ico"));
                AddToIconDictionaries("SetExternal", GetIconPath(icon_main_folder, "geometry/set_external.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/set_external.ico"));
                AddToIconDictionaries("Scale", GetIconPath(icon_main_folder, "geometry/scale.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/scale.ico"));
                AddToIconDictionaries("Shapes", GetIconPath(icon_main_folder, "geometry/shapes.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/shapes.ico"));
                AddToIconDictionaries("ShowExcavGeom", GetIconPath(icon_main_folder, "geometry/show_excav_geom.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/show_excav_geom.ico"));
                AddToIconDictionaries("ShowGeology", GetIconPath(icon_main_folder, "geometry/show_geology.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/show_geology.ico"));
                AddToIconDictionaries("ShowIntersectedGeom", GetIconPath(icon_main_folder, "geometry/show_intersected_geom.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/show_intersected_geom.ico"));
                AddToIconDictionaries("SimplifyTriangulation", GetIconPath(icon_main_folder, "geometry/simplify_triangulation.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/simplify_triangulation.ico"));
                AddToIconDictionaries("Sweep", GetIconPath(icon_main_folder, "geometry/sweep.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/sweep.ico"));
                AddToIconDictionaries("UngroupDisjoint", GetIconPath(icon_main_folder, "geometry/ungroup_disjoint.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/ungroup_disjoint.ico"));
                AddToIconDictionaries("UngroupNonManifold", GetIconPath(icon_main_folder, "geometry/ungroup_non_manifold.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/ungroup_non_manifold.ico"));
                AddToIconDictionaries("TransformFreehand", GetIconPath(icon_main_folder, "geometry/transform_freehand.ico"), GetIconPath(icon_main_folder, "geometry/darktheme/transform_freehand.ico"));
                // Groundwater boundary-condition icons, each with a darktheme file under the
                // Groundwater folder.
                AddToIconDictionaries("BCFlow", GetIconPath(icon_main_folder, "Groundwater/bc_flow.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_flow.ico"));
                AddToIconDictionaries("BCFlow1", GetIconPath(icon_main_folder, "Groundwater/bc_flow1.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_flow1.ico"));
                AddToIconDictionaries("BCNormalDischarge", GetIconPath(icon_main_folder, "Groundwater/bc_normal_discharge.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_normal_discharge.ico"));
                AddToIconDictionaries("BCNormalTrans", GetIconPath(icon_main_folder, "Groundwater/bc_normal_trans.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_normal_trans.ico"));
                AddToIconDictionaries("BCPorePressure", GetIconPath(icon_main_folder, "Groundwater/bc_pore_pressure.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_pore_pressure.ico"));
                AddToIconDictionaries("BCPorePressureTransient", GetIconPath(icon_main_folder, "Groundwater/bc_pore_pressure_transient.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_pore_pressure_transient.ico"));
                AddToIconDictionaries("BCPressureHead", GetIconPath(icon_main_folder, "Groundwater/bc_pressure_head.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_pressure_head.ico"));
                AddToIconDictionaries("BCPressureHeadTransient", GetIconPath(icon_main_folder, "Groundwater/bc_pressure_head_transient.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_pressure_head_transient.ico"));
                AddToIconDictionaries("BCPZeroTotalHead", GetIconPath(icon_main_folder, "Groundwater/bc_pzero_total_head.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_pzero_total_head.ico"));
                AddToIconDictionaries("BCTotal", GetIconPath(icon_main_folder, "Groundwater/bc_total.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_total.ico"));
                AddToIconDictionaries("BCTotalHead", GetIconPath(icon_main_folder, "Groundwater/bc_total_head.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_total_head.ico"));
                AddToIconDictionaries("BCUndefined", GetIconPath(icon_main_folder, "Groundwater/bc_undefined.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_undefined.ico"));
                AddToIconDictionaries("BCUndefinedOld", GetIconPath(icon_main_folder, "Groundwater/bc_undefined_old.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_undefined_old.ico"));
                AddToIconDictionaries("BCVerti", GetIconPath(icon_main_folder, "Groundwater/bc_verti.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_verti.ico"));
                AddToIconDictionaries("BCVerticalTrans", GetIconPath(icon_main_folder, "Groundwater/bc_vertical_trans.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_vertical_trans.ico"));
                AddToIconDictionaries("BCZeroFlowNone", GetIconPath(icon_main_folder, "Groundwater/bc_zero_flow_none.ico"), GetIconPath(icon_main_folder, "Groundwater/darktheme/bc_zero_flow_none.ico"));
                // Material icons follow the same folder plus darktheme pattern.
                AddToIconDictionaries("AddMaterials", GetIconPath(icon_main_folder, "material/assign_materials.ico"), GetIconPath(icon_main_folder, "material/darktheme/assign_materials.ico"));
                AddToIconDictionaries("AddMaterialsCuttingPlane", GetIconPath(icon_main_folder, "material/assign_materials_cutting_plane.ico"), GetIconPath(icon_main_folder, "material/darktheme/assign_materials_cutting_plane.ico"));
                AddToIconDictionaries("BoreholeManager", GetIconPath(icon_main_folder, "material/borehole_manager.ico"), GetIconPath(icon_main_folder, "material/darktheme/borehole_manager.ico"));
                AddToIconDictionaries("MaterialDialog", GetIconPath(icon_main_folder, "material/material_dialog.ico"), GetIconPath(icon_main_folder, "material/darktheme/material_dialog.ico"));
                // Selection icons here sit under "Selection/", with dark files in its darktheme
                // subfolder.
                AddToIconDictionaries("AnySelection", GetIconPath(icon_main_folder, "Selection/any.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/any.ico"));
                AddToIconDictionaries("CancelSelection", GetIconPath(icon_main_folder, "Selection/cancel.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/cancel.ico"));
                AddToIconDictionaries("EdgeSelection", GetIconPath(icon_main_folder, "Selection/edge.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/edge.ico"));
                AddToIconDictionaries("EntitySelection", GetIconPath(icon_main_folder, "Selection/entity.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/entity.ico"));
                AddToIconDictionaries("FaceSelection", GetIconPath(icon_main_folder, "Selection/face.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/face.ico"));
                AddToIconDictionaries("SelectionMode", GetIconPath(icon_main_folder, "Selection/selection_mode.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/selection_mode.ico"));
                AddToIconDictionaries("SelectionNone", GetIconPath(icon_main_folder, "Selection/selection_none.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/selection_none.ico"));
                AddToIconDictionaries("SpecialSelect", GetIconPath(icon_main_folder, "Selection/special_select.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/special_select.ico"));
                AddToIconDictionaries("VertexSelection", GetIconPath(icon_main_folder, "Selection/vertex.ico"), GetIconPath(icon_main_folder, "Selection/darktheme/vertex.ico"));
                AddToIconDictionaries("AddMultipleSection", GetIconPath(icon_main_folder, "Section/add_multiple_section.ico"), GetIconPath(icon_main_folder, "Section/darktheme/add_multiple_section.ico"));
                AddToIconDictionaries("AddSingleSection", GetIconPath(icon_main_folder, "Section/add_single_section.ico"), GetIconPath(icon_main_folder, "Section/darktheme/add_single_section.ico"));
                // Support property icons, each with a dark variant under "support/darktheme/".
                AddToIconDictionaries("BeamProperty", GetIconPath(icon_main_folder, "support/beam_property.ico"), GetIconPath(icon_main_folder, "support/darktheme/beam_property.ico"));
                AddToIconDictionaries("BoltProperty", GetIconPath(icon_main_folder, "support/bolt_property.ico"), GetIconPath(icon_main_folder, "support/darktheme/bolt_property.ico"));
                AddToIconDictionaries("PileProperty", GetIconPath(icon_main_folder, "support/pile_property.ico"), GetIconPath(icon_main_folder, "support/darktheme/pile_property.ico"));
                AddToIconDictionaries("LinerProperty", GetIconPath(icon_main_folder, "support/liner_property.ico"), GetIconPath(icon_main_folder, "support/darktheme/liner_property.ico"));
                AddToIconDictionaries("LinerLayer", GetIconPath(icon_main_folder, "support/liner_layer.ico"), GetIconPath(icon_main_folder, "support/darktheme/liner_layer.ico"));
                // View icons use "view/" and "view/darktheme/".
                AddToIconDictionaries("LoadCamera", GetIconPath(icon_main_folder, "view/load_camera.ico"), GetIconPath(icon_main_folder, "view/darktheme/load_camera.ico"));
                AddToIconDictionaries("ViewCenter", GetIconPath(icon_main_folder, "view/view_center.ico"), GetIconPath(icon_main_folder, "view/darktheme/view_center.ico"));
                AddToIconDictionaries("Viewports", GetIconPath(icon_main_folder, "view/viewports.ico"), GetIconPath(icon_main_folder, "view/darktheme/viewports.ico"));
                // Load icons use "loads/" and "loads/darktheme/"; this is the last key in the
                // 3D-only block.
                AddToIconDictionaries("AddLoad", GetIconPath(icon_main_folder, "loads/add_load.ico"), GetIconPath(icon_main_folder, "loads/darktheme/add_load.ico"));
                AddToIconDictionaries("SeismicLoading", GetIconPath(icon_main_folder, "loads/seismic_loading.ico"), GetIconPath(icon_main_folder, "loads/darktheme/seismic_loading.ico"));
            }
            // Keys registered only when isCad2DApplication is true; see the 3D block above for the
            // keys the two blocks share. This icon_main_folder is a local scoped to this block and
            // is changed below, unlike the one in the 3D block.
            if (isCad2DApplication)
            {
                string icon_main_folder = "/ScientificComputing;component/Icons/";
                // Zoom, pan and visibility icons each have a dark file under "darktheme/".
                AddToIconDictionaries("ZoomIn", GetIconPath(icon_main_folder, "zoom_in.ico"), GetIconPath(icon_main_folder, "darktheme/zoom_in.ico"));
                AddToIconDictionaries("ZoomOut", GetIconPath(icon_main_folder, "zoom_out.ico"), GetIconPath(icon_main_folder, "darktheme/zoom_out.ico"));
                AddToIconDictionaries("ZoomAll", GetIconPath(icon_main_folder, "zoom_all.ico"), GetIconPath(icon_main_folder, "darktheme/zoom_all.ico"));
                AddToIconDictionaries("ZoomWindow", GetIconPath(icon_main_folder, "zoom_window.ico"), GetIconPath(icon_main_folder, "darktheme/zoom_window.ico"));
                AddToIconDictionaries("Pan", GetIconPath(icon_main_folder, "zoom_pan.ico"), GetIconPath(icon_main_folder, "darktheme/zoom_pan.ico"));
                AddToIconDictionaries("ZoomLock", GetIconPath(icon_main_folder, "zoom_lock.ico"), GetIconPath(icon_main_folder, "darktheme/zoom_lock.ico"));
                AddToIconDictionaries("InvisibleBlue", GetIconPath(icon_main_folder, "invisible_blue.ico"), GetIconPath(icon_main_folder, "darktheme/invisible_blue.ico"));
                AddToIconDictionaries("InvisibleDark", GetIconPath(icon_main_folder, "invisible_dark.ico"), GetIconPath(icon_main_folder, "darktheme/invisible_dark.ico"));
                AddToIconDictionaries("VisibleBlue", GetIconPath(icon_main_folder, "visible_blue.ico"), GetIconPath(icon_main_folder, "darktheme/visible_blue.ico"));
                AddToIconDictionaries("VisibleDark", GetIconPath(icon_main_folder, "visible_dark.ico"), GetIconPath(icon_main_folder, "darktheme/visible_dark.ico"));
                // From here many entries pass an empty dark path, so both modes show the default
                // icon.
                AddToIconDictionaries("Coordinates", GetIconPath(icon_main_folder, "coordinates.ico"), "");
                AddToIconDictionaries("Arc", GetIconPath(icon_main_folder, "arc.ico"), "");
                AddToIconDictionaries("Circle", GetIconPath(icon_main_folder, "circle.ico"), "");
                AddToIconDictionaries("Grid", GetIconPath(icon_main_folder, "dot_grid.ico"), GetIconPath(icon_main_folder, "darktheme/dot_grid.ico"));
                AddToIconDictionaries("Snap", GetIconPath(icon_main_folder, "Snap.ico"), GetIconPath(icon_main_folder, "darktheme/Snap.ico"));
                AddToIconDictionaries("PickVertex", GetIconPath(icon_main_folder, "pick_vertex.ico"), "");
                AddToIconDictionaries("PickSegment", GetIconPath(icon_main_folder, "pick_segment.ico"), "");
                AddToIconDictionaries("AnnotationPolyline", GetIconPath(icon_main_folder, "tool_polyline.ico"), "");
                AddToIconDictionaries("AnnotationPolygon", GetIconPath(icon_main_folder, "tool_polygon.ico"), "");
                AddToIconDictionaries("AnnotationArrow", GetIconPath(icon_main_folder, "tool_arrow.ico"), "");
                AddToIconDictionaries("AnnotationRectangle", GetIconPath(icon_main_folder, "tool_rectangle.ico"), "");
                AddToIconDictionaries("AnnotationAxes", GetIconPath(icon_main_folder, "tool_axes.ico"), "");
                AddToIconDictionaries("AnnotationImage", GetIconPath(icon_main_folder, "tool_image.ico"), "");
                AddToIconDictionaries("AnnotationEllipse", GetIconPath(icon_main_folder, "tool_ellipse.ico"), "");
                AddToIconDictionaries("AnnotationText", GetIconPath(icon_main_folder, "tool_text.ico"), "");
                AddToIconDictionaries("AnnotationTable", GetIconPath(icon_main_folder, "tool_table.ico"), "");
                AddToIconDictionaries("AnnotationLineSegment", GetIconPath(icon_main_folder, "tool_line_segment.ico"), "");
                AddToIconDictionaries("AnnotationMeasure", GetIconPath(icon_main_folder, "tool_measure.ico"), "");
                AddToIconDictionaries("AnnotationMeasureLength", GetIconPath(icon_main_folder, "tool_measure_length.ico"), "");
                AddToIconDictionaries("AnnotationMeasureWidth", GetIconPath(icon_main_folder, "tool_measure_width.ico"), "");
                AddToIconDictionaries("AnnotationMeasureRatio", GetIconPath(icon_main_folder, "tool_measure_ratio.ico"), "");
                AddToIconDictionaries("AnnotationMeasureHeight", GetIconPath(icon_main_folder, "tool_measure_height.ico"), "");
                AddToIconDictionaries("AnnotationMeasureAngle", GetIconPath(icon_main_folder, "tool_measure_angle.ico"), "");

                // Appending changes the base for the next three lines: the folder becomes the
                // shared icon folder plus "selection/", and "darktheme/selectnodes.ico" then
                // resolves inside that selection folder.
                icon_main_folder += "selection/";
                AddToIconDictionaries("SelectNodes", GetIconPath(icon_main_folder, "selectnodes.ico"), GetIconPath(icon_main_folder, "darktheme/selectnodes.ico"));
                AddToIconDictionaries("SelectVertices", GetIconPath(icon_main_folder, "selectvertices.ico"), GetIconPath(icon_main_folder, "darktheme/selectvertices.ico"));
                AddToIconDictionaries("SelectSegments", GetIconPath(icon_main_folder, "selectsegments.ico"), GetIconPath(icon_main_folder, "darktheme/selectsegments.ico"));

                // Resets the base so DotsMenu resolves directly under the shared icon folder
                // rather than the selection folder.
                icon_main_folder = "/ScientificComputing;component/Icons/";
                AddToIconDictionaries("DotsMenu", GetIconPath(icon_main_folder, "dots_menu.ico"), "");
            }

            // Set current mode and icon to default

            DefaultModeModelTransparency = 80;
            // Values are copied into CurrentModelTransparency by ChangeTheme when a mode is
            // selected; the default value is copied in below as the starting value.
            DarkModeModelTransparency = 30;
            // Starts in default mode, matching the initial _themeMode. These members now point at
            // the freshly built default tables, so edits through ModifyColorBrushDictionary on the
            // default mode show through them immediately.
            CurrentModeColorDictionary = DefaultModeColorDictionary;
            CurrentModePenDictionary = DefaultModePenDictionary;
            CurrentModeThemeNameDictionary = DefaultModeThemeNameDictionary;
            CurrentModelTransparency = DefaultModeModelTransparency;

            // CurrentIconDictionary is set only when Workspace.iconControl is non-null; otherwise
            // it keeps its earlier value, which is null on the first call.
            if (!(Workspace.iconControl == null))
            {
                CurrentIconDictionary = DefaultModeIconDictionary;
            }

            // Cursors
            string custom_cursor_folder = "pack://application:,,,/ScientificComputing;component/Cursors/";
            // Cursor tables are built last; CurrentModeCursorDictionary is assigned only after
            // they are filled, so it is never left pointing at a half-built table.
            DefaultModeCursorDictionary = new Dictionary<string, Cursor>();
            DarkModeCursorDictionary = new Dictionary<string, Cursor>();
            
            // None of these three calls names a dark file, so both modes share each Cursor object,
            // and switching mode does not change which cursor GetCustomCursor returns.
            AddToCursorDictionaries("Pickbox", custom_cursor_folder, "pickbox.cur");
            AddToCursorDictionaries("Null", custom_cursor_folder, "nullcursor.cur");
            AddToCursorDictionaries("AssignMaterial", custom_cursor_folder, "assign_material.cur");
            
            CurrentModeCursorDictionary = DefaultModeCursorDictionary;
        }

        // ===========================================================================
        private static string GetIconPath(string app_path, string icon_path)
        {
            // Plain concatenation with no separator handling, so the caller supplies the trailing
            // slash. Example: a folder ending in "Icons/" plus "darktheme/zoom_in.ico" yields a
            // path ending in "Icons/darktheme/zoom_in.ico"; without the slash the folder name and
            // file name would run together.
            return string.Format("{0}{1}", app_path, icon_path);
        }

        /// <summary>
        /// True only for DARK_THEME; with just two enum values this and IsCurrentThemeDefault are
        /// opposites, and both return false only for an out-of-range mode value.
        /// </summary>
        public static bool IsDarkMode()
        {
            return _themeMode == ThemeControl.eThemeModes.DARK_THEME;
        }

        /// <summary>
        /// True only while _themeMode is DEFAULT_THEME, which is also its starting value before any
        /// ChangeTheme call.
        /// </summary>
        public static bool IsCurrentThemeDefault()
        {
            return _themeMode == ThemeControl.eThemeModes.DEFAULT_THEME;
        }

        // ===========================================================================
        public static void ChangeTheme(eThemeModes themeMode)
        {
            // The mode is recorded before the tables are swapped, so IsDarkMode reflects the
            // requested mode even if a later step in this method throws. It must run after
            // InitializeThemes, or the table lookups below fail on null references.
            _themeMode = themeMode;
            // Only DARK_THEME selects the dark tables; every other value takes the else branch and
            // the default tables.
            if (themeMode == eThemeModes.DARK_THEME)
            {
                CurrentModeColorDictionary = DarkModeColorDictionary;
                CurrentModePenDictionary = DarkModePenDictionary;
                CurrentModeThemeNameDictionary = DarkModeThemeNameDictionary;
                CurrentModelTransparency = DarkModeModelTransparency;
                CurrentModeCursorDictionary = DarkModeCursorDictionary;
                // Stored as a Color rather than a brush, with the same RGB as the dark
                // ProgramHighlightBoxColor brush.
                Application.Current.Resources["RFCHighlightColor"] = Color.FromRgb(0, 122, 204);
            }
            else
            {
                CurrentModeColorDictionary = DefaultModeColorDictionary;
                CurrentModePenDictionary = DefaultModePenDictionary;
                CurrentModeThemeNameDictionary = DefaultModeThemeNameDictionary;
                CurrentModelTransparency = DefaultModeModelTransparency;
                CurrentModeCursorDictionary = DefaultModeCursorDictionary;
                // Default value matches the default ProgramHighlightBoxColor, (255,250,205).
                Application.Current.Resources["RFCHighlightColor"] = Color.FromRgb(255, 250, 205);
            }

            // Change the theme names for each framework element.
            Application.Current.Resources["ProgramThemeName"] = CurrentModeThemeNameDictionary["ProgramThemeName"];
            Application.Current.Resources["ProgramMenuThemeName"] = CurrentModeThemeNameDictionary["ProgramMenuThemeName"];
            Application.Current.Resources["ProgramSliderThemeName"] = CurrentModeThemeNameDictionary["ProgramSliderThemeName"];

            // Copies exactly these sixteen brush keys into application resources; the other color
            // keys, such as ProgramTextLightColor or ViewportBackgroundColor, are read straight
            // from CurrentModeColorDictionary by code instead. A brush replaced through
            // ModifyColorBrushDictionary reaches the resources only when it is listed here.
            UpdateResourceFromColorDictionary("ProgramThemeColor");
            UpdateResourceFromColorDictionary("ProgramTextColor");
            UpdateResourceFromColorDictionary("ProgramTextBoxColor");
            UpdateResourceFromColorDictionary("ProgramHeaderColor");
            UpdateResourceFromColorDictionary("ProgramBorderColor");
            UpdateResourceFromColorDictionary("ProgramBorderColorTwo");
            UpdateResourceFromColorDictionary("ProgramHighlightBoxColor");
            UpdateResourceFromColorDictionary("ProgramHighlightBoxColorTwo");
            UpdateResourceFromColorDictionary("ProgramPressedDownColor");
            UpdateResourceFromColorDictionary("ProgramPressedDownColorTwo");
            UpdateResourceFromColorDictionary("ProgramHoverColor");
            UpdateResourceFromColorDictionary("ProgramScrollBarColor");
            UpdateResourceFromColorDictionary("ProgramStageSelectorColor");
            UpdateResourceFromColorDictionary("ProgramDialogueBoxColor");
            UpdateResourceFromColorDictionary("ProgramBlueTextColor");
            UpdateResourceFromColorDictionary("ProgramErrorColor");
        }

        /// <summary>
        /// A key absent from the active color table is skipped, leaving whatever value the
        /// application resources already held under that name.
        /// </summary>
        private static void UpdateResourceFromColorDictionary(string key)
        {
            if (CurrentModeColorDictionary.ContainsKey(key))
                Application.Current.Resources[key] = CurrentModeColorDictionary[key];
        }

        // ===========================================================================
        public static System.Drawing.Color GetViewportColor(string name)
        {
            // Looks the key up in the active mode's color table and converts the WPF color with
            // ToDrawingColor; switching mode changes the result for keys whose two brushes differ.
            if (CurrentModeColorDictionary.ContainsKey(name))
                return CurrentModeColorDictionary[name].Color.ToDrawingColor();

            // Fallback for an unknown key is fully transparent black (alpha 0), not an exception,
            // so a misspelled key draws nothing rather than failing.
            return System.Drawing.Color.FromArgb(0, 0, 0, 0);
        }

        // ===========================================================================
        public static System.Windows.Input.Cursor GetCustomCursor(string name)
        {
            // Returns the Cursor object from the active mode's table; since the three registered
            // cursors are shared between modes, the result is the same in both.
            if (CurrentModeCursorDictionary.ContainsKey(name))
                return CurrentModeCursorDictionary[name];

            // Callers receive null for an unknown key and must handle it themselves.
            return null;
        }

        /// <summary>
        /// Static readonly rather than const, set by the type's static initializer before
        /// InitializeThemes uses it as a pen key; code can pass it to the pen methods instead of
        /// repeating the string.
        /// </summary>
        public static readonly string CAD2D_SELECTION_HIGHLIGHT_PEN = "SelectionHighlightPen";
    };
}
