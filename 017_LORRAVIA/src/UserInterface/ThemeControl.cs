/*
 * Holds two parallel sets of theme resources, one for the default look and one for the dark look,
 * and switches the application between them. InitializeThemes must run first. It builds paired
 * dictionaries of brushes, pens, theme name strings, icon path strings and cursors, freezes every
 * brush and pen it adds, and points each Current property at the default set. ChangeTheme then
 * points every Current dictionary at the chosen mode and copies the six theme names and a fixed
 * list of colour brushes into Application.Current.Resources, where resource lookups can find them.
 * Other colours, pens, cursors and icons stay in the dictionaries and are read through the Current
 * properties, GetViewportColor and GetCustomCursor. The Modify and Update methods edit entries in
 * place, and because the Current properties hold the same dictionary objects, edits to the active
 * mode show up through them at once.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// All state is static and shared by the whole application. Apart from _themeMode,
    /// ThemeChanging, the Guid and key fields and iconControl, every dictionary here is null until
    /// InitializeThemes runs, so any lookup, Add or Modify call made before then throws
    /// NullReferenceException.
    /// </summary>
    public static class ThemeControl
    {
        // ###############################################
        // SECTION: DICTIONARY INITIALIZATIONS
        // ###############################################

        private static Dictionary<string, SolidColorBrush> DefaultModeColorDictionary;
        /// <summary>
        /// This colour pair and the pairs below are filled by the Add helpers, which insert each
        /// key into both members of a pair. After InitializeThemes, a key present in one mode is
        /// therefore present in the other. Only ModifyPenDictionary can give a single mode a key
        /// the other lacks.
        /// </summary>
        private static Dictionary<string, SolidColorBrush> DarkModeColorDictionary;

        /// <summary>
        /// AddToPenDictionaries freezes the pens it stores. ModifyPenDictionary and
        /// ModifyPenInAllDictionaries store the pen exactly as given.
        /// </summary>
        private static Dictionary<string, Pen> DefaultModePenDictionary;
        private static Dictionary<string, Pen> DarkModePenDictionary;

        /// <summary>
        /// Each maps the six resource keys that ChangeTheme publishes to a theme name string.
        /// ChangeTheme indexes all six directly, and ModifyThemeNameDictionary can only replace
        /// values, so the six keys stay present in both dictionaries.
        /// </summary>
        private static Dictionary<string, string> DefaultModeThemeNameDictionary;
        private static Dictionary<string, string> DarkModeThemeNameDictionary;

        /// <summary>
        /// Filled only by AddToCursorDictionaries during InitializeThemes. This class has no method
        /// that edits a cursor entry afterwards.
        /// </summary>
        private static Dictionary<string, Cursor> DefaultModeCursorDictionary;
        private static Dictionary<string, Cursor> DarkModeCursorDictionary;

        /// <summary>
        /// Plain integers that InitializeThemes sets to 80 and 30. InitializeThemes and ChangeTheme
        /// copy them into CurrentModelTransparency.
        /// </summary>
        private static int DefaultModeModelTransparency;
        private static int DarkModeModelTransparency;

        /// <summary>
        /// Public and writable, so a value set from outside lasts only until the next
        /// InitializeThemes or ChangeTheme call overwrites it with the mode's stored number.
        /// </summary>
        public static int CurrentModelTransparency;

        /// <summary>
        /// These hold component path strings, not loaded images. They are public fields, so
        /// replacing a whole dictionary object from outside would not change what
        /// CurrentIconDictionary already references.
        /// </summary>
        public static Dictionary<string, string> DefaultModeIconDictionary;
        public static Dictionary<string, string> DarkModeIconDictionary;
        /// <summary>
        /// Refers to one of the two icon dictionaries, not a copy. InitializeThemes sets it to the
        /// default dictionary, and later calls to ChangeTheme set it to the chosen mode's
        /// dictionary.
        /// </summary>
        public static Dictionary<string, string> CurrentIconDictionary;

        // ###############################################
        // SECTION: DICTIONARY CONTROLS
        // ###############################################

        public static bool IsDarkMode()
        {
            // Reads _themeMode, which only ChangeTheme sets, so this reports the last requested
            // mode even before InitializeThemes has built any dictionary.
            return _themeMode == eThemeModes.DARK_THEME;
        }

        public static bool IsCurrentThemeDefault()
        {
            // For the two declared enum members this is the exact opposite of IsDarkMode. Both
            // return false only when ChangeTheme was given an integer cast to eThemeModes that
            // matches neither member.
            return _themeMode == eThemeModes.DEFAULT_THEME;
        }

        /// <summary>
        /// This selector and the two that follow map a mode to its dictionary. Any value outside
        /// the two declared members falls through the switch to the default-mode dictionary instead
        /// of throwing.
        /// </summary>
        private static Dictionary<string, Pen> getPenDictionary(eThemeModes mode)
        {
            switch (mode)
            {
                case eThemeModes.DEFAULT_THEME: return DefaultModePenDictionary;
                case eThemeModes.DARK_THEME: return DarkModePenDictionary;
            };

            return DefaultModePenDictionary;
        }

        private static Dictionary<string, SolidColorBrush> getColorBrushDictionary(eThemeModes mode)
        {
            switch (mode)
            {
                case eThemeModes.DEFAULT_THEME: return DefaultModeColorDictionary;
                case eThemeModes.DARK_THEME: return DarkModeColorDictionary;
            };

            return DefaultModeColorDictionary;
        }

        private static Dictionary<string, string> getThemeNameDictionary(eThemeModes mode)
        {
            switch (mode)
            {
                case eThemeModes.DEFAULT_THEME: return DefaultModeThemeNameDictionary;
                case eThemeModes.DARK_THEME: return DarkModeThemeNameDictionary;
            };

            return DefaultModeThemeNameDictionary;
        }

        /// <summary>
        /// Replaces a brush only when the key already exists, and ignores an unknown key without
        /// error, so this cannot create new colour keys. The brush is stored as given, without
        /// being frozen. Application.Current.Resources is not touched. For keys in ChangeTheme's
        /// list, the new brush reaches the application's resources only on the next ChangeTheme
        /// call.
        /// </summary>
        public static void ModifyColorBrushDictionary(eThemeModes mode, string key, SolidColorBrush new_val)
        {
            Dictionary<string, SolidColorBrush> dict = getColorBrushDictionary(mode);
            if (dict.ContainsKey(key))
            {
                dict[key] = new_val;
            }
        }

        /// <summary>
        /// Same replace-only rule as for brushes, which keeps intact the six keys that ChangeTheme
        /// indexes. A new name for the active mode is published only when ChangeTheme next runs.
        /// </summary>
        public static void ModifyThemeNameDictionary(eThemeModes mode, string key, string new_val)
        {
            Dictionary<string, string> dict = getThemeNameDictionary(mode);
            if (dict.ContainsKey(key))
            {
                dict[key] = new_val;
            }
        }

        /// <summary>
        /// Unlike the brush and theme name versions, this inserts the key when it is absent, but
        /// only into the chosen mode's dictionary. For example, adding "Foo" to DARK_THEME leaves
        /// the default dictionary without "Foo", and reading it there by indexer would throw
        /// KeyNotFoundException.
        /// </summary>
        public static void ModifyPenDictionary(eThemeModes mode, string key, Pen new_val)
        {
            Dictionary<string, Pen> dict = getPenDictionary(mode);
            if (dict.ContainsKey(key))
            {
                dict[key] = new_val;
            }
            else
            {
                dict.Add(key, new_val);
            }
        }

        /// <summary>
        /// Writes the same pen instance under the key into both mode dictionaries, replacing or
        /// inserting in each, so the key resolves to one pen whichever mode is active. Unlike
        /// AddToPenDictionaries, this does not freeze the pen.
        /// </summary>
        public static void ModifyPenInAllDictionaries(string key, Pen new_val)
        {
            Dictionary<string, Pen> dict = DefaultModePenDictionary;
            if (dict.ContainsKey(key))
            {
                dict[key] = new_val;
            }
            else
            {
                dict.Add(key, new_val);
            }

            dict = DarkModePenDictionary;
            if (dict.ContainsKey(key))
            {
                dict[key] = new_val;
            }
            else
            {
                dict.Add(key, new_val);
            }
        }

        /// <summary>
        /// The Current properties are assigned only by InitializeThemes and ChangeTheme, and after
        /// InitializeThemes each holds one of its two mode dictionaries itself, never a copy. Reads
        /// through them therefore see Modify edits at once.
        /// </summary>
        public static Dictionary<string, string> CurrentModeThemeNameDictionary { get; private set; }

        public static Dictionary<string, SolidColorBrush> CurrentModeColorDictionary { get; private set; }

        public static Dictionary<string, Pen> CurrentModePenDictionary { get; private set; }

        /// <summary>
        /// Used by GetCustomCursor. Like the other Current properties, it stays null until
        /// InitializeThemes assigns it.
        /// </summary>
        public static Dictionary<string, Cursor> CurrentModeCursorDictionary { get; private set; }

        /// <summary>
        /// A null or empty dark_val falls back to default_val, so both modes share one path.
        /// Dictionary.Add throws ArgumentException on a repeated key. The default dictionary is
        /// written first, so a key already there stops the call before the dark dictionary changes,
        /// while a key present only in the dark dictionary leaves the new default entry added.
        /// </summary>
        public static void AddToIconDictionaries(string key, string default_val, string dark_val = "")
        {
            if (string.IsNullOrEmpty(dark_val))
            {
                dark_val = default_val;
            }

            DefaultModeIconDictionary.Add(key, default_val);
            DarkModeIconDictionary.Add(key, dark_val);
        }

        /// <summary>
        /// Replaces paths only for keys already present in each dictionary, then publishes the
        /// active mode's path under the same key in Application.Current.Resources. For example,
        /// with key "Save" and no dark_val, both modes get default_val and the resource becomes
        /// default_val in either mode. A key missing from the active dictionary makes the final
        /// lookup throw KeyNotFoundException.
        /// </summary>
        public static void UpdateResourceInIconDictionary(string key, string default_val, string dark_val = "")
        {
            if (string.IsNullOrEmpty(dark_val))
            {
                dark_val = default_val;
            }

            if (DefaultModeIconDictionary.ContainsKey(key))
            {
                DefaultModeIconDictionary[key] = default_val;
            }
            if (DarkModeIconDictionary.ContainsKey(key))
            {
                DarkModeIconDictionary[key] = dark_val;
            }
            // CurrentIconDictionary is the same object as one of the two dictionaries just edited,
            // so this reads the value written above.
            Application.Current.Resources[key] = CurrentIconDictionary[key];
        }

        /// <summary>
        /// default_val cannot be null
        /// if dark_val is null, or not given, default_val is used for both
        /// </summary>
        private static void AddToColorBrushDictionaries(string key, SolidColorBrush default_val, SolidColorBrush dark_val = null)
        {
            // A frozen brush cannot be changed and can be read from any thread, which lets one
            // instance be shared by both modes and by the resources ChangeTheme writes. Predefined
            // Brushes members arrive already frozen, hence the IsFrozen check. A null default_val
            // throws NullReferenceException here.
            if (!default_val.IsFrozen)
            {
                default_val.Freeze();
            }

            // With no dark brush, the same frozen instance goes into both dictionaries, as happens
            // for LabelBackgroundBrush and SelectedLabelBrush.
            if (dark_val == null)
            {
                dark_val = default_val;
            }
            else
            {
                if (!dark_val.IsFrozen)
                {
                    dark_val.Freeze();
                }
            }

            // Add throws ArgumentException on a repeated key, so each colour key can be registered
            // only once per InitializeThemes run.
            DefaultModeColorDictionary.Add(key, default_val);
            DarkModeColorDictionary.Add(key, dark_val);
        }

        /// <summary>
        /// Same freeze-and-share steps as for brushes, but public, so callers can register new pen
        /// keys after InitializeThemes. A repeated key throws ArgumentException from Add. Passing
        /// null or the same pen for dark_val stores one instance for both modes, as ErrorPen and
        /// BlueHighlight do.
        /// </summary>
        public static void AddToPenDictionaries(string key, Pen default_val, Pen dark_val = null)
        {
            if (!default_val.IsFrozen)
            {
                default_val.Freeze();
            }

            if (dark_val == null)
            {
                dark_val = default_val;
            }
            else
            {
                if (!dark_val.IsFrozen)
                {
                    dark_val.Freeze();
                }
            }

            DefaultModePenDictionary.Add(key, default_val);
            DarkModePenDictionary.Add(key, dark_val);
        }

        /// <summary>
        /// Builds the resource URI with Path.Combine. Because cursor_path ends in '/', the file
        /// name is appended directly: ".../Cursors/" and "pickbox.cur" give
        /// ".../Cursors/pickbox.cur". The cursor is created from the resource stream during this
        /// call, not when first requested.
        /// </summary>
        private static void AddToCursorDictionaries(string key, string cursor_path, string filename, string dark_filename = "")
        {
            Cursor cur = new Cursor(Application.GetResourceStream(new Uri(Path.Combine(cursor_path, filename))).Stream);
            // An empty dark_filename reuses the default Cursor object for dark mode instead of
            // loading a second copy from the same stream.
            Cursor dark_cur = (string.IsNullOrEmpty(dark_filename)) ? cur :
                new Cursor(Application.GetResourceStream(new Uri(Path.Combine(cursor_path, dark_filename))).Stream);

            DefaultModeCursorDictionary.Add(key, cur);
            DarkModeCursorDictionary.Add(key, dark_cur);
        }

        /// <summary>
        /// Fixed identifiers exposed as readonly fields, so other code can compare against them but
        /// cannot reassign them.
        /// </summary>
        public static readonly Guid PRESET_DEFAULT_ID = new Guid("AB4223FD-7BC1-4502-A7C1-0874A3E46BA5");
        public static readonly Guid preset_toon_id = new Guid("56B2A452-CE49-4CDE-8B48-4B8D96FB07E3");
        public static readonly Guid preset_sunset_id = new Guid("7F45D508-B6A5-4C93-9506-166BCE66EE53");
        public static readonly Guid preset_water_color_id = new Guid("E8981556-99A0-41AC-9C16-C4E4395197E7");
        public static readonly Guid PRESET_DARK_ID = new Guid("3032CB57-32DA-4F83-B1EA-865329B75E4B");

        /// <summary>
        /// InitializeThemes registers the dashed red selection pen in both pen dictionaries under
        /// this key, so callers can look it up by the same string.
        /// </summary>
        public static readonly string CAD2D_SELECTION_HIGHLIGHT_PEN = "SelectionHighlightPen";

        /// <summary>
        /// Starts at DEFAULT_THEME and changes only in ChangeTheme. InitializeThemes does not reset
        /// it.
        /// </summary>
        private static eThemeModes _themeMode = eThemeModes.DEFAULT_THEME;

        /// <summary>
        /// A public flag with a public setter. Within this class only its initializer assigns it,
        /// to false, and nothing here reads it.
        /// </summary>
        public static bool ThemeChanging { get; set; } = false;

        /// <summary>
        /// Each member carries a DescriptionWithFileLabel attribute holding two strings.
        /// ChangeTheme treats DARK_THEME as dark and every other value as default.
        /// </summary>
        public enum eThemeModes
        {
            [DescriptionWithFileLabel("Default Theme", "DefaultTheme")] DEFAULT_THEME,
            [DescriptionWithFileLabel("Dark Theme", "DarkTheme")] DARK_THEME
        }

        /// <summary>
        /// Must run before any member that reads the dictionaries. Every dictionary is created
        /// anew, so a second call discards edits made through the Modify and Update methods. It
        /// also points the Current properties back at the default set, while _themeMode keeps
        /// whatever ChangeTheme last stored. Nothing is written to Application.Current.Resources
        /// here; that happens in ChangeTheme and UpdateResourceInIconDictionary.
        /// </summary>
        public static void InitializeThemes()
        {
            // Six keys, matched one for one by the six resource writes in ChangeTheme. The values
            // are theme name strings handed to the UI through those resources. The dark dictionary
            // uses one name for all six keys.
            DefaultModeThemeNameDictionary = new Dictionary<string, string>()
            {
                { "ProgramThemeName", "Office2010Silver" },
                { "ProgramMenuThemeName", "Office2016Colorful" },
                { "ProgramSliderThemeName", "VS2017Light" },
                { "ProgramToolbarThemeName", "Office2010Silver" },
                { "ProgramDialogThemeName", "Office2019Colorful" },
                { "ProgramDXGridThemeName", "Office2019Colorful" }
            };

            DarkModeThemeNameDictionary = new Dictionary<string, string>()
            {
                { "ProgramThemeName", "VS2017Dark" },
                { "ProgramMenuThemeName", "VS2017Dark" },
                { "ProgramSliderThemeName", "VS2017Dark" },
                { "ProgramToolbarThemeName", "VS2017Dark" },
                { "ProgramDialogThemeName", "VS2017Dark" },
                { "ProgramDXGridThemeName", "VS2017Dark" }
            };

            // Both colour dictionaries must exist before the first AddToColorBrushDictionaries
            // call, since that call adds into them directly.
            DefaultModeColorDictionary = new Dictionary<string, SolidColorBrush>();
            DarkModeColorDictionary = new Dictionary<string, SolidColorBrush>();

            // General Program Theme Colors
            AddToColorBrushDictionaries("ProgramThemeColor", new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                                                             new SolidColorBrush(Color.FromRgb(45, 45, 48)));
            // Color.FromRgb always yields full opacity (alpha 255). Entries below that need
            // transparency use Color.FromArgb and give alpha as the first argument.
            AddToColorBrushDictionaries("ProgramTextColor", new SolidColorBrush(Color.FromRgb(20, 20, 20)),
                                                           new SolidColorBrush(Color.FromRgb(243, 243, 243)));
            // Predefined Brushes members are already frozen, so AddToColorBrushDictionaries stores
            // them unchanged.
            AddToColorBrushDictionaries("ProgramTextLightColor", Brushes.Gray, Brushes.LightGray);
            AddToColorBrushDictionaries("ProgramTextBoxColor", Brushes.White, new SolidColorBrush(Color.FromRgb(51, 51, 55)));
            AddToColorBrushDictionaries("ProgramHeaderColor", new SolidColorBrush(Color.FromRgb(244, 245, 247)),
                                                              new SolidColorBrush(Color.FromRgb(32, 32, 32)));
            // border colour = #D3D3D3
            AddToColorBrushDictionaries("ProgramBorderColor", new SolidColorBrush(Color.FromRgb(211, 211, 211)),
                                                              new SolidColorBrush(Color.FromRgb(67, 67, 70)));
            // Both modes get equal RGB values here but two separate brush objects. Passing one
            // brush, or omitting the dark brush, would store a single shared instance instead.
            AddToColorBrushDictionaries("ProgramBorderColorTwo", new SolidColorBrush(Color.FromRgb(106, 106, 106)),
                                                                 new SolidColorBrush(Color.FromRgb(106, 106, 106)));
            // The default and dark colours here, (255,250,205) and (0,122,204), are the same
            // values that ChangeTheme writes as the plain Color resource RFCHighlightColor.
            AddToColorBrushDictionaries("ProgramHighlightBoxColor", new SolidColorBrush(Color.FromRgb(255, 250, 205)),
                                                                    new SolidColorBrush(Color.FromRgb(0, 122, 204)));
            AddToColorBrushDictionaries("ProgramHighlightBoxColorTwo", new SolidColorBrush(Color.FromRgb(220, 220, 220)),
                                                                       new SolidColorBrush(Color.FromRgb(90, 90, 90)));
            AddToColorBrushDictionaries("ProgramPressedDownColor", new SolidColorBrush(Color.FromRgb(244, 221, 124)),
                                                                   new SolidColorBrush(Color.FromRgb(0, 103, 172)));
            AddToColorBrushDictionaries("ProgramPressedDownColorTwo", new SolidColorBrush(Color.FromRgb(251, 211, 163)),
                                                                      new SolidColorBrush(Color.FromRgb(128, 128, 128)));
            AddToColorBrushDictionaries("ProgramHoverColor", new SolidColorBrush(Color.FromRgb(172, 172, 172)),
                                                             new SolidColorBrush(Color.FromRgb(160, 160, 160)));
            AddToColorBrushDictionaries("ProgramScrollBarColor", new SolidColorBrush(Color.FromRgb(192, 192, 192)),
                                                                 new SolidColorBrush(Color.FromRgb(104, 104, 104)));
            AddToColorBrushDictionaries("ProgramStageSelectorColor", new SolidColorBrush(Color.FromRgb(251, 211, 163)),
                                                                     new SolidColorBrush(Color.FromRgb(0, 122, 204)));
            AddToColorBrushDictionaries("ProgramDialogueBoxColor", new SolidColorBrush(Color.FromRgb(211, 211, 211)),
                                                                   new SolidColorBrush(Color.FromRgb(83, 83, 90)));
            AddToColorBrushDictionaries("ProgramBlueTextColor", new SolidColorBrush(Color.FromRgb(51, 51, 255)),
                                                                new SolidColorBrush(Color.FromRgb(0, 150, 200)));
            // ProgramAnnotationTableHeaderColor is not in ChangeTheme's list of published keys, so
            // its brush is reached only through CurrentModeColorDictionary.
            AddToColorBrushDictionaries("ProgramAnnotationTableHeaderColor", new SolidColorBrush(Color.FromRgb(211, 211, 211)),
                                                                             new SolidColorBrush(Color.FromRgb(35, 35, 37)));
            AddToColorBrushDictionaries("ProgramErrorColor", new SolidColorBrush(Color.FromRgb(255, 228, 225)),
                                                             new SolidColorBrush(Color.FromRgb(186, 34, 4)));
            AddToColorBrushDictionaries("ProgramDataGridColumnHeaderStyle", new SolidColorBrush(Color.FromRgb(56, 56, 56)),
                                                                            new SolidColorBrush(Color.FromRgb(45, 45, 48)));
            AddToColorBrushDictionaries("ProgramDataGridTypeLabelColor", new SolidColorBrush(Color.FromRgb(249, 249, 249)),
                                                                         new SolidColorBrush(Color.FromRgb(51, 51, 55)));
            AddToColorBrushDictionaries("ProgramDataGridSubHeaderColor", new SolidColorBrush(Color.FromRgb(220, 220, 220)),
                                                                         new SolidColorBrush(Color.FromRgb(66, 66, 70)));
            AddToColorBrushDictionaries("ProgramDataGridBorderColor", new SolidColorBrush(Color.FromRgb(187, 187, 187)),
                                                                         new SolidColorBrush(Color.FromRgb(78, 78, 85)));
            AddToColorBrushDictionaries("ProgramTabControlSelectedTabColor", new SolidColorBrush(Color.FromRgb(249, 249, 249)),
                                                                             new SolidColorBrush(Color.FromRgb(66, 66, 70)));
            AddToColorBrushDictionaries("ProgramTabControlInactiveTabColor", new SolidColorBrush(Color.FromRgb(220, 220, 220)),
                                                                             new SolidColorBrush(Color.FromRgb(51, 51, 55)));
            AddToColorBrushDictionaries("ProgramTabControlHoveringTabColor", new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                                                                             new SolidColorBrush(Color.FromRgb(78, 78, 82)));
            AddToColorBrushDictionaries("ProgramDataGridHighlightColor", new SolidColorBrush(Colors.LightGreen),
                                                                        new SolidColorBrush(Colors.DarkGreen));

            // 3D View window colors
            AddToColorBrushDictionaries("ViewCubeFace", new SolidColorBrush(Color.FromArgb(240, 77, 77, 77)),
                                                        new SolidColorBrush(Color.FromRgb(245, 245, 245)));
            // None of the viewport entries from ViewCubeFace down to SelectedLabelBrush are
            // published by ChangeTheme. Callers read them through GetViewportColor or
            // CurrentModeColorDictionary. ViewCubeFace's default uses alpha 240, so it is slightly
            // translucent, and its dark value is near white, reversing the light and dark roles.
            AddToColorBrushDictionaries("ViewCubeText", Brushes.White, Brushes.Black);
            AddToColorBrushDictionaries("ViewCubeHighlight", new SolidColorBrush(Color.FromRgb(255, 69, 0)),
                                                             new SolidColorBrush(Color.FromArgb(255, 120, 180, 225)));
            AddToColorBrushDictionaries("ViewCubeRingText", Brushes.Black,
                                                            new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)));
            AddToColorBrushDictionaries("ViewCubeEdges", Brushes.Black, Brushes.Black);

            // The dark axis colours keep the red, green and blue order but raise the other two
            // channels to 45. For example, X goes from (255,0,0) to (255,45,45), which lightens it
            // against the dark viewport background.
            AddToColorBrushDictionaries("CoordinateArrowX", new SolidColorBrush(Color.FromRgb(255, 0, 0)),
                                                            new SolidColorBrush(Color.FromArgb(255, 255, 45, 45)));
            AddToColorBrushDictionaries("CoordinateArrowY", new SolidColorBrush(Color.FromRgb(0, 128, 0)),
                                                            new SolidColorBrush(Color.FromArgb(255, 45, 255, 45)));
            AddToColorBrushDictionaries("CoordinateArrowZ", new SolidColorBrush(Color.FromRgb(0, 0, 255)),
                                                            new SolidColorBrush(Color.FromArgb(255, 45, 45, 255)));
            AddToColorBrushDictionaries("CursorTextColor", Brushes.Black, Brushes.White);
            AddToColorBrushDictionaries("MeshLinesColor", Brushes.Black, Brushes.White);
            // The dark viewport background is (51,51,51) at full alpha, while the default is the
            // predefined white brush.
            AddToColorBrushDictionaries("ViewportBackgroundColor", Brushes.White,
                                                                   new SolidColorBrush(Color.FromArgb(255, 51, 51, 51)));
            AddToColorBrushDictionaries("NodeElementColor", Brushes.Black, Brushes.White);
            AddToColorBrushDictionaries("NodeTextColor", Brushes.Black, Brushes.White);
            // Alpha 65 in default mode and 75 in dark mode keeps this brush mostly transparent in
            // both modes.
            AddToColorBrushDictionaries("ConstructionMaterialColor", new SolidColorBrush(Color.FromArgb(65, 125, 125, 125)),
                                                                     new SolidColorBrush(Color.FromArgb(75, 255, 255, 255)));
            AddToColorBrushDictionaries("GeneralLineColor", Brushes.White, Brushes.Black);
            AddToColorBrushDictionaries("ViewportRulers", Brushes.White, Brushes.Black);
            AddToColorBrushDictionaries("PolylineVertexBrush", Brushes.White, Brushes.Black);
            // Only a default brush is given here, so both modes share this one frozen brush. Alpha
            // 128 makes it about half transparent.
            AddToColorBrushDictionaries("LabelBackgroundBrush", new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)));
            AddToColorBrushDictionaries("SelectedLabelBrush", new SolidColorBrush(Color.FromArgb(128, 255, 0, 0)));

            // Pen Colors
            Pen CAD2D_SELECTION_HIGHLIGHT_PEN_color = new Pen(Brushes.Red, 1.0f);
            // The pens are set up before AddToPenDictionaries freezes them. Setting DashStyle on a
            // pen after it has been frozen would throw InvalidOperationException, so this order
            // matters.
            CAD2D_SELECTION_HIGHLIGHT_PEN_color.DashStyle = DashStyles.Dash;
            Pen ConstructionLinesEntityDashes_default = new Pen(Brushes.Red, 1.0f);
            Pen ConstructionLinesEntityDashes_dark = new Pen(Brushes.Green, 1.0f);
            // One DashStyle with the pattern {2, 5} and offset 0 is assigned to both
            // construction-line pens, so they differ only in brush: red in default mode, green in
            // dark mode.
            DashStyle dashes = new DashStyle(new double[] { 2, 5 }, 0);
            ConstructionLinesEntityDashes_default.DashStyle = dashes;
            ConstructionLinesEntityDashes_dark.DashStyle = dashes;
            Pen blue_highlight_pen = new Pen(Brushes.Blue, 1.0f);
            blue_highlight_pen.DashStyle = DashStyles.Dash;
            Pen preview_line_pen = new Pen(Brushes.Green, 1.0f);
            preview_line_pen.DashStyle = DashStyles.Dash;
            Pen error_pen = new Pen(Brushes.Red, 2.0f);
            Pen grey_dash_pen = new Pen(Brushes.LightGray, 1.0f);
            grey_dash_pen.DashStyle = DashStyles.Dash;

            // The pen dictionaries are created here, after the pens above are built and before
            // AddToPenDictionaries fills them.
            DefaultModePenDictionary = new Dictionary<string, Pen>();
            DarkModePenDictionary = new Dictionary<string, Pen>();

            AddToPenDictionaries("ViewportRulers", new Pen(Brushes.Black, 1.0f), new Pen(Brushes.White, 1.0f));
            AddToPenDictionaries("PolylineVertices", new Pen(Brushes.Black, 1.0f), new Pen(Brushes.White, 1.0f));

            // The same pen object is passed for both modes, so the selection highlight looks
            // identical whichever mode is active.
            AddToPenDictionaries(CAD2D_SELECTION_HIGHLIGHT_PEN, CAD2D_SELECTION_HIGHLIGHT_PEN_color, CAD2D_SELECTION_HIGHLIGHT_PEN_color);
            AddToPenDictionaries("ViewportGrid", new Pen(Brushes.Black, 2.0f), new Pen(Brushes.White, 2.0f));
            AddToPenDictionaries("SnapPointEntity", new Pen(Brushes.Black, 1.0f), new Pen(Brushes.White, 1.0f));
            // Snap highlights swap red in default mode for green in dark mode, matching the
            // construction-line dash colours.
            AddToPenDictionaries("SnapPointEntityHighlight", new Pen(Brushes.Red, 1.0f), new Pen(Brushes.Green, 1.0f));
            AddToPenDictionaries("ConstructionLinesEntityDashes", ConstructionLinesEntityDashes_default, ConstructionLinesEntityDashes_dark);
            AddToPenDictionaries("ConstructionLinesEntityMarkers", new Pen(Brushes.Black, 1.0f), new Pen(Brushes.White, 1.0f));
            AddToPenDictionaries("BlueHighlight", blue_highlight_pen, blue_highlight_pen);
            AddToPenDictionaries("PreviewLinePen", preview_line_pen, preview_line_pen);
            // A null dark pen makes dark mode share the 2.0-thickness red error pen.
            AddToPenDictionaries("ErrorPen", error_pen, null);
            AddToPenDictionaries("GreyDashPen", grey_dash_pen, grey_dash_pen);

            // Icon entries store component path strings. Unlike brushes and pens, nothing is
            // frozen or loaded here.
            DefaultModeIconDictionary = new Dictionary<string, string>();
            DarkModeIconDictionary = new Dictionary<string, string>();
            // An empty dark path makes dark mode reuse the default path, as for AppIcon and Null
            // here.
            AddToIconDictionaries("AppIcon", "/ScientificComputing;component/Icons/null.ico", "");
            AddToIconDictionaries("Null", "/ScientificComputing;component/Icons/null.ico", "");
            AddToIconDictionaries("Cancel", "/ScientificComputing;component/Icons/delete.ico",
                                            "/ScientificComputing;component/Icons/delete.ico");
            AddToIconDictionaries("Done", "/ScientificComputing;component/Icons/check_mark.ico",
                                          "/ScientificComputing;component/Icons/check_mark.ico");
            // Dark variants of most icons sit in a darktheme subfolder next to the default file,
            // keeping the same file name.
            AddToIconDictionaries("Pan_Normal_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/pan.ico",
                                                               "/ScientificComputing;component/Icons/eyeshot/darktheme/pan.ico");
            AddToIconDictionaries("Pan_Hover_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/pan-hover.ico",
                                                              "/ScientificComputing;component/Icons/eyeshot/darktheme/pan-hover.ico");
            AddToIconDictionaries("Pan_Selected_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/pan-selected.ico",
                                                                 "/ScientificComputing;component/Icons/eyeshot/darktheme/pan-selected.ico");
            AddToIconDictionaries("Rotate_Normal_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/rotate.ico",
                                                                  "/ScientificComputing;component/Icons/eyeshot/darktheme/rotate.ico");
            AddToIconDictionaries("Rotate_Hover_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/rotate-hover.ico",
                                                                 "/ScientificComputing;component/Icons/eyeshot/darktheme/rotate-hover.ico");
            AddToIconDictionaries("Rotate_Selected_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/rotate-selected.ico",
                                                                "/ScientificComputing;component/Icons/eyeshot/darktheme/rotate-selected.ico");
            AddToIconDictionaries("Zoom_Normal_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoom.ico",
                                                                "/ScientificComputing;component/Icons/eyeshot/darktheme/zoom.ico");
            AddToIconDictionaries("Zoom_Hover_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoom-hover.ico",
                                                               "/ScientificComputing;component/Icons/eyeshot/darktheme/zoom-hover.ico");
            AddToIconDictionaries("Zoom_Selected_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoom-selected.ico",
                                                                "/ScientificComputing;component/Icons/eyeshot/darktheme/zoom-selected.ico");
            AddToIconDictionaries("ZoomFit_Normal_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoomfit.ico",
                                                                   "/ScientificComputing;component/Icons/eyeshot/darktheme/zoomfit.ico");
            AddToIconDictionaries("ZoomFit_Hover_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoomfit-hover.ico",
                                                                  "/ScientificComputing;component/Icons/eyeshot/darktheme/zoomfit-hover.ico");
            AddToIconDictionaries("ZoomFit_Selected_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoomfit-selected.ico",
                                                                   "/ScientificComputing;component/Icons/eyeshot/darktheme/zoomfit-selected.ico");
            AddToIconDictionaries("ZoomWindow_Normal_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoomwindow.ico",
                                                                      "/ScientificComputing;component/Icons/eyeshot/darktheme/zoomwindow.ico");
            AddToIconDictionaries("ZoomWindow_Hover_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoomwindow-hover.ico",
                                                                     "/ScientificComputing;component/Icons/eyeshot/darktheme/zoomwindow-hover.ico");
            AddToIconDictionaries("ZoomWindow_Selected_ViewportButton", "/ScientificComputing;component/Icons/eyeshot/zoomwindow-selected.ico",
                                                                      "/ScientificComputing;component/Icons/eyeshot/darktheme/zoomwindow-selected.ico");
            AddToIconDictionaries("PlotHyd", "/ScientificComputing;component/Icons/plot_hyd.ico",
                                             "/ScientificComputing;component/Icons/darktheme/plot_hyd.ico");
            AddToIconDictionaries("LockBW", "/ScientificComputing;component/Icons/lock_bw.ico",
                                            "/ScientificComputing;component/Icons/darktheme/lock_bw.ico");
            AddToIconDictionaries("MagGlass", "/ScientificComputing;component/Icons/mag_glass.ico",
                                              "/ScientificComputing;component/Icons/darktheme/mag_glass.ico");
            AddToIconDictionaries("MagGlassCheck", "/ScientificComputing;component/Icons/mag_glass_check.ico",
                                                   "/ScientificComputing;component/Icons/darktheme/mag_glass_check.ico");
            AddToIconDictionaries("SelectAll", "/ScientificComputing;component/Icons/select_all.ico",
                                               "/ScientificComputing;component/Icons/darktheme/select_all.ico");
            AddToIconDictionaries("Selection", "/ScientificComputing;component/Icons/selection.ico",
                                               "/ScientificComputing;component/Icons/darktheme/selection.ico");
            AddToIconDictionaries("SelectionChecked", "/ScientificComputing;component/Icons/selection_checked.ico",
                                                      "/ScientificComputing;component/Icons/darktheme/selection_checked.ico");
            AddToIconDictionaries("Gripper", "/ScientificComputing;component/Icons/gripper.ico",
                                             "/ScientificComputing;component/Icons/darktheme/gripper.ico");
            AddToIconDictionaries("AccordionCollapsed", "/ScientificComputing;component/Icons/accordion_collapsed.ico",
                                                        "/ScientificComputing;component/Icons/darktheme/accordion_collapsed.ico");
            AddToIconDictionaries("AccordionExpanded", "/ScientificComputing;component/Icons/accordion_expanded.ico",
                                                       "/ScientificComputing;component/Icons/darktheme/accordion_expanded.ico");
            AddToIconDictionaries("AppendRow", "/ScientificComputing;component/Icons/append_row.ico",
                                               "/ScientificComputing;component/Icons/darktheme/append_row.ico");
            AddToIconDictionaries("CollapseAll", "/ScientificComputing;component/Icons/collapse_all.ico",
                                                 "/ScientificComputing;component/Icons/darktheme/collapse_all.ico");
            AddToIconDictionaries("CopyMultiple", "/ScientificComputing;component/Icons/copy_multiple.ico",
                                                  "/ScientificComputing;component/Icons/darktheme/copy_multiple.ico");
            AddToIconDictionaries("DialogSelectAll", "/ScientificComputing;component/Icons/dialog_select_all.ico",
                                                     "/ScientificComputing;component/Icons/darktheme/dialog_select_all.ico");
            AddToIconDictionaries("DialogDeselectAll", "/ScientificComputing;component/Icons/dialog_deselect_all.ico",
                                                       "/ScientificComputing;component/Icons/darktheme/dialog_deselect_all.ico");
            AddToIconDictionaries("Decimals", "/ScientificComputing;component/Icons/decimals.ico",
                                              "/ScientificComputing;component/Icons/darktheme/decimals.ico");
            AddToIconDictionaries("ExpandAll", "/ScientificComputing;component/Icons/expand_all.ico",
                                               "/ScientificComputing;component/Icons/darktheme/expand_all.ico");
            AddToIconDictionaries("ExportIcon", "/ScientificComputing;component/Icons/export.ico",
                                                "/ScientificComputing;component/Icons/darktheme/export.ico");
            AddToIconDictionaries("Garbage", "/ScientificComputing;component/Icons/garbage.ico",
                                             "/ScientificComputing;component/Icons/darktheme/garbage.ico");
            AddToIconDictionaries("GarbageBlue", "/ScientificComputing;component/Icons/garbage_blue.ico",
                                                 "/ScientificComputing;component/Icons/darktheme/garbage_blue.ico");
            AddToIconDictionaries("Help", "/ScientificComputing;component/Icons/help.ico",
                                          "/ScientificComputing;component/Icons/darktheme/help.ico");
            AddToIconDictionaries("QuestionMark", "/ScientificComputing;component/Icons/dialog/question_mark.ico",
                                                  "/ScientificComputing;component/Icons/dialog/darktheme/question_mark.ico");
            // The default path given is already the darktheme question mark, and the empty dark
            // argument falls back to it, so both modes show that one file.
            AddToIconDictionaries("QuestionMarkWhite", "/ScientificComputing;component/Icons/dialog/darktheme/question_mark.ico", "");
            AddToIconDictionaries("HamburgerMenu", "/ScientificComputing;component/Icons/hamburger_menu.ico",
                                                   "/ScientificComputing;component/Icons/darktheme/hamburger_menu.ico");
            AddToIconDictionaries("Information", "/ScientificComputing;component/Icons/information.ico",
                                                 "/ScientificComputing;component/Icons/darktheme/information.ico");
            // Both modes are given the darktheme information file explicitly, unlike Information
            // above, which swaps between two files.
            AddToIconDictionaries("InformationLight", "/ScientificComputing;component/Icons/darktheme/information.ico",
                                                      "/ScientificComputing;component/Icons/darktheme/information.ico");
            AddToIconDictionaries("InsertRow", "/ScientificComputing;component/Icons/insert_row.ico",
                                               "/ScientificComputing;component/Icons/darktheme/insert_row.ico");
            AddToIconDictionaries("InsertRowAfter", "/ScientificComputing;component/Icons/insert_row_after.ico",
                                                    "/ScientificComputing;component/Icons/darktheme/insert_row_after.ico");
            AddToIconDictionaries("InsertRowBefore", "/ScientificComputing;component/Icons/insert_row_before.ico",
                                                     "/ScientificComputing;component/Icons/darktheme/insert_row_before.ico");
            AddToIconDictionaries("ImportIcon", "/ScientificComputing;component/Icons/import.ico",
                                                "/ScientificComputing;component/Icons/darktheme/import.ico");
            AddToIconDictionaries("Paste", "/ScientificComputing;component/Icons/paste.ico", "");
            AddToIconDictionaries("Pencil", "/ScientificComputing;component/Icons/pencil.ico",
                                            "/ScientificComputing;component/Icons/darktheme/pencil.ico");
            AddToIconDictionaries("Redo", "/ScientificComputing;component/Icons/redo.ico",
                                          "/ScientificComputing;component/Icons/darktheme/redo.ico");
            AddToIconDictionaries("Refresh", "/ScientificComputing;component/Icons/refresh.ico",
                                             "/ScientificComputing;component/Icons/darktheme/refresh.ico");
            AddToIconDictionaries("Repair", "/ScientificComputing;component/Icons/repair.ico",
                                            "/ScientificComputing;component/Icons/darktheme/repair.ico");
            AddToIconDictionaries("TechnicalSupport", "/ScientificComputing;component/Icons/technical_support.ico",
                                                      "/ScientificComputing;component/Icons/darktheme/technical_support.ico");
            // Passing the same path twice has the same effect as passing an empty dark path: both
            // modes share the file.
            AddToIconDictionaries("RSInsight", "/ScientificComputing;component/Icons/RSInsight.ico",
                                               "/ScientificComputing;component/Icons/RSInsight.ico");
            AddToIconDictionaries("Theme", "/ScientificComputing;component/Icons/theme.ico",
                                           "/ScientificComputing;component/Icons/darktheme/theme.ico");
            AddToIconDictionaries("Undo", "/ScientificComputing;component/Icons/undo.ico",
                                          "/ScientificComputing;component/Icons/darktheme/undo.ico");
            AddToIconDictionaries("UserData", "/ScientificComputing;component/Icons/user_data.ico",
                                              "/ScientificComputing;component/Icons/darktheme/user_data.ico");
            AddToIconDictionaries("DialogAdd", "/ScientificComputing;component/Icons/dialog/dialog_add.ico",
                                               "/ScientificComputing;component/Icons/dialog/darktheme/dialog_add.ico");
            AddToIconDictionaries("DialogClick", "/ScientificComputing;component/Icons/dialog/click_select.ico",
                                                 "/ScientificComputing;component/Icons/dialog/darktheme/click_select_dark.ico");
            AddToIconDictionaries("DialogCopy", "/ScientificComputing;component/Icons/dialog/dialog_copy.ico",
                                                "/ScientificComputing;component/Icons/dialog/darktheme/dialog_copy.ico");
            AddToIconDictionaries("DialogDelete", "/ScientificComputing;component/Icons/dialog/dialog_delete.ico",
                                                  "/ScientificComputing;component/Icons/dialog/darktheme/dialog_delete.ico");
            AddToIconDictionaries("DialogFilter", "/ScientificComputing;component/Icons/dialog/dialog_filter.ico",
                                                  "/ScientificComputing;component/Icons/dialog/darktheme/dialog_filter.ico");
            AddToIconDictionaries("DialogFilterBlack", "/ScientificComputing;component/Icons/dialog/dialog_filter_black.ico",
                                                       "/ScientificComputing;component/Icons/dialog/darktheme/dialog_filter_black.ico");
            AddToIconDictionaries("DocGear", "/ScientificComputing;component/Icons/file/doc_gear.ico",
                                             "/ScientificComputing;component/Icons/file/darktheme/doc_gear.ico");
            AddToIconDictionaries("FilterSlider", "/ScientificComputing;component/Icons/dialog/filter_slider.ico",
                                                  "/ScientificComputing;component/Icons/dialog/darktheme/filter_slider.ico");
            AddToIconDictionaries("DialogDuplicate", "/ScientificComputing;component/Icons/dialog_create_duplicate.ico",
                                                     "/ScientificComputing;component/Icons/darktheme/dialog_create_duplicate.ico");
            AddToIconDictionaries("Open", "/ScientificComputing;component/Icons/file/open.ico",
                                          "/ScientificComputing;component/Icons/file/darktheme/open.ico");
            AddToIconDictionaries("Print", "/ScientificComputing;component/Icons/file/print.ico",
                                           "/ScientificComputing;component/Icons/file/darktheme/print.ico");
            AddToIconDictionaries("Save", "/ScientificComputing;component/Icons/file/save.ico",
                                          "/ScientificComputing;component/Icons/file/darktheme/save.ico");
            AddToIconDictionaries("SaveAs", "/ScientificComputing;component/Icons/file/save_as.ico",
                                            "/ScientificComputing;component/Icons/file/darktheme/save_as.ico");
            AddToIconDictionaries("DisplayOptionsGeneral", "/ScientificComputing;component/Icons/display_options.ico",
                                                           "/ScientificComputing;component/Icons/display_options.ico");
            AddToIconDictionaries("ReportGenerator", "/ScientificComputing;component/Icons/info_viewer.ico",
                                                     "/ScientificComputing;component/Icons/info_viewer.ico");
            AddToIconDictionaries("AddWaterSurface", "/ScientificComputing;component/Icons/Groundwater/add_water_surface.ico",
                                                     "/ScientificComputing;component/Icons/Groundwater/darktheme/add_water_surface.ico");
            AddToIconDictionaries("AddWaterSurfaceByLocation", "/ScientificComputing;component/Icons/Groundwater/add_water_surface_by_locations.ico",
                                                     "/ScientificComputing;component/Icons/Groundwater/darktheme/add_water_surface_by_locations.ico");
            AddToIconDictionaries("XZCountourPlane", "/ScientificComputing;component/Icons/results/XZ_contour_plane.ico",
                                                     "/ScientificComputing;component/Icons/results/darktheme/XZ_contour_plane.ico");
            AddToIconDictionaries("XYCountourPlane", "/ScientificComputing;component/Icons/results/XY_contour_plane.ico",
                                                     "/ScientificComputing;component/Icons/results/darktheme/XY_contour_plane.ico");
            AddToIconDictionaries("YZCountourPlane", "/ScientificComputing;component/Icons/results/YZ_contour_plane.ico",
                                                     "/ScientificComputing;component/Icons/results/darktheme/YZ_contour_plane.ico");
            // This entry and several below pass an empty dark path, so both modes show the same
            // icon file.
            AddToIconDictionaries("DisplayOptions", "/ScientificComputing;component/Icons/display_options.ico",
                                                    "");
            AddToIconDictionaries("ProjectSettings", "/ScientificComputing;component/Icons/project_settings.ico",
                                                     "");
            AddToIconDictionaries("Gear", "/ScientificComputing;component/Icons/gear.ico",
                                          "");
            AddToIconDictionaries("PickList", "/ScientificComputing;component/Icons/value_picker.ico",
                                              "");
            AddToIconDictionaries("Calculator", "/ScientificComputing;component/Icons/compute.ico",
                                              "");
            AddToIconDictionaries("Play", "/ScientificComputing;component/Icons/play.ico",
                                              "/ScientificComputing;component/Icons/darktheme/play.ico");
            AddToIconDictionaries("Pause", "/ScientificComputing;component/Icons/pause.ico",
                                              "/ScientificComputing;component/Icons/darktheme/pause.ico");
            AddToIconDictionaries("SkipBack", "/ScientificComputing;component/Icons/skipback.ico",
                                              "/ScientificComputing;component/Icons/darktheme/skipback.ico");
            AddToIconDictionaries("SkipForward", "/ScientificComputing;component/Icons/skipforward.ico",
                                              "/ScientificComputing;component/Icons/darktheme/skipforward.ico");
            AddToIconDictionaries("GSICalculator", "/ScientificComputing;component/Icons/gsi.ico",
                                                   "");
            AddToIconDictionaries("Alert", "/ScientificComputing;component/Icons/alert.ico", "");
            AddToIconDictionaries("Chart", "/ScientificComputing;component/Icons/chart.ico", "");
            AddToIconDictionaries("Histogram", "/ScientificComputing;component/Icons/histogram_plot.ico",
                                               "/ScientificComputing;component/Icons/darktheme/histogram_plot.ico");
            AddToIconDictionaries("Cumulative", "/ScientificComputing;component/Icons/cumulative_plot.ico",
                                                "/ScientificComputing;component/Icons/darktheme/cumulative_plot.ico");
            AddToIconDictionaries("ScatterPlot", "/ScientificComputing;component/Icons/scatter_plot.ico",
                                                "/ScientificComputing;component/Icons/darktheme/scatter_plot.ico");
            AddToIconDictionaries("InputDistribution", "/ScientificComputing;component/Icons/input_distribution.ico",
                                                "/ScientificComputing;component/Icons/darktheme/input_distribution.ico");
            AddToIconDictionaries("BestFitDistribution", "/ScientificComputing;component/Icons/bestfit_distribution.ico",
                                                "/ScientificComputing;component/Icons/darktheme/bestfit_distribution.ico");
            AddToIconDictionaries("RelativeFrequency", "/ScientificComputing;component/Icons/input_distribution.ico",
                                                      "/ScientificComputing;component/Icons/darktheme/relative_frequency.ico");
            AddToIconDictionaries("Symmetry", "/ScientificComputing;component/Icons/symmetry.ico", "");
            AddToIconDictionaries("GWBC", "/ScientificComputing;component/Icons/Groundwater/gwbc.ico", "");

            // The distribution icons follow the same pattern of a default file with a matching
            // darktheme file in the distributions folder.
            AddToIconDictionaries("distNone", "/ScientificComputing;component/Icons/distributions/dist_none.ico",
                                              "/ScientificComputing;component/Icons/distributions/darktheme/dist_none.ico");
            AddToIconDictionaries("distExponential", "/ScientificComputing;component/Icons/distributions/dist_exponential.ico",
                                                     "/ScientificComputing;component/Icons/distributions/darktheme/dist_exponential.ico");
            AddToIconDictionaries("distBeta", "/ScientificComputing;component/Icons/distributions/dist_beta.ico",
                                              "/ScientificComputing;component/Icons/distributions/darktheme/dist_beta.ico");
            AddToIconDictionaries("distGamma", "/ScientificComputing;component/Icons/distributions/dist_gamma.ico",
                                               "/ScientificComputing;component/Icons/distributions/darktheme/dist_gamma.ico");
            AddToIconDictionaries("distLognormal", "/ScientificComputing;component/Icons/distributions/dist_lognormal.ico",
                                                   "/ScientificComputing;component/Icons/distributions/darktheme/dist_lognormal.ico");
            AddToIconDictionaries("distNormal", "/ScientificComputing;component/Icons/distributions/dist_normal.ico",
                                                "/ScientificComputing;component/Icons/distributions/darktheme/dist_normal.ico");
            AddToIconDictionaries("distTriangular", "/ScientificComputing;component/Icons/distributions/dist_triangular.ico",
                                                    "/ScientificComputing;component/Icons/distributions/darktheme/dist_triangular.ico");
            AddToIconDictionaries("distUniform", "/ScientificComputing;component/Icons/distributions/dist_uniform.ico",
                                                 "/ScientificComputing;component/Icons/distributions/darktheme/dist_uniform.ico");

            // app_path must end in '/', because GetIconPath joins strings without adding a
            // separator.
            string app_path = "/ScientificComputing;component/Icons/";
            // GetIconPath gives "/ScientificComputing;component/Icons/dots_menu.ico", and the
            // empty dark path makes both modes use it.
            AddToIconDictionaries("DotsMenu", GetIconPath(app_path, "dots_menu.ico"), "");

            // Stored now and copied into CurrentModelTransparency below; ChangeTheme copies the
            // value for the chosen mode later.
            DefaultModeModelTransparency = 80;
            DarkModeModelTransparency = 30;

            // Set the current mode to be the default mode.
            CurrentModeColorDictionary = DefaultModeColorDictionary;
            CurrentModePenDictionary = DefaultModePenDictionary;
            CurrentModeThemeNameDictionary = DefaultModeThemeNameDictionary;
            CurrentModelTransparency = DefaultModeModelTransparency;
            // ChangeTheme reassigns CurrentIconDictionary to follow the selected mode.
            CurrentIconDictionary = DefaultModeIconDictionary;

            // Unlike the icon paths, this is an absolute pack URI, because AddToCursorDictionaries
            // passes it to the single-string Uri constructor, which requires an absolute URI.
            string app_path_cursor = @"pack://application:,,,/ScientificComputing;component/Cursors/";
            DefaultModeCursorDictionary = new Dictionary<string, Cursor>();
            DarkModeCursorDictionary = new Dictionary<string, Cursor>();
            // All three cursors pass an empty dark file name, so the default and dark dictionaries
            // hold the same Cursor objects.
            AddToCursorDictionaries("Pickbox", app_path_cursor, "pickbox.cur", "");
            AddToCursorDictionaries("Null", app_path_cursor, "nullcursor.cur", "");
            AddToCursorDictionaries("AssignMaterial", app_path_cursor, "assign_material.cur", "");
            // Assigned apart from the other Current properties because the cursor dictionaries
            // exist only from this point on.
            CurrentModeCursorDictionary = DefaultModeCursorDictionary;
        }

        /// <summary>
        /// Plain concatenation with no separator check: "a/" and "b.ico" give "a/b.ico", but "a"
        /// and "b.ico" give "ab.ico".
        /// </summary>
        public static string GetIconPath(string app_path, string icon_path)
        {
            return string.Format("{0}{1}", app_path, icon_path);
        }

        /// <summary>
        /// The mode is stored first, so IsDarkMode and IsCurrentThemeDefault reflect the request
        /// even if a later resource write throws. DARK_THEME selects the dark set, and any other
        /// value, declared or not, selects the default set. Both InitializeThemes and a running
        /// Application are required, since the dictionaries and Application.Current are used
        /// without null checks.
        /// </summary>
        public static void ChangeTheme(eThemeModes themeMode)
        {

            _themeMode = themeMode;
            
            if (themeMode == eThemeModes.DARK_THEME)
            {
                CurrentModeColorDictionary = DarkModeColorDictionary;
                CurrentModePenDictionary = DarkModePenDictionary;
                CurrentModeThemeNameDictionary = DarkModeThemeNameDictionary;
                CurrentModelTransparency = DarkModeModelTransparency;
                CurrentIconDictionary = DarkModeIconDictionary;
                CurrentModeCursorDictionary = DarkModeCursorDictionary;
                // Written as a plain Color, not a brush, using the same RGB values as
                // ProgramHighlightBoxColor in each mode.
                Application.Current.Resources["RFCHighlightColor"] = Color.FromRgb(0, 122, 204);
                
            }
            else
            {
                CurrentModeColorDictionary = DefaultModeColorDictionary;
                CurrentModePenDictionary = DefaultModePenDictionary;
                CurrentModeThemeNameDictionary = DefaultModeThemeNameDictionary;
                CurrentModelTransparency = DefaultModeModelTransparency;
                CurrentIconDictionary = DefaultModeIconDictionary;
                CurrentModeCursorDictionary = DefaultModeCursorDictionary;
                Application.Current.Resources["RFCHighlightColor"] = Color.FromRgb(255, 250, 205);
            }

            // The six theme names are rewritten on every call, so a ModifyThemeNameDictionary
            // change to the chosen mode takes effect here. Each indexer throws
            // KeyNotFoundException if its key is missing.
            Application.Current.Resources["ProgramThemeName"] = CurrentModeThemeNameDictionary["ProgramThemeName"];
            Application.Current.Resources["ProgramMenuThemeName"] = CurrentModeThemeNameDictionary["ProgramMenuThemeName"];
            Application.Current.Resources["ProgramSliderThemeName"] = CurrentModeThemeNameDictionary["ProgramSliderThemeName"];
            Application.Current.Resources["ProgramToolbarThemeName"] = CurrentModeThemeNameDictionary["ProgramToolbarThemeName"];
            Application.Current.Resources["ProgramDialogThemeName"] = CurrentModeThemeNameDictionary["ProgramDialogThemeName"];
            Application.Current.Resources["ProgramDXGridThemeName"] = CurrentModeThemeNameDictionary["ProgramDXGridThemeName"];

            // Only the keys listed here are copied from the current colour dictionary. A colour
            // added in InitializeThemes reaches Application.Current.Resources only if it is also
            // listed here. Pens, cursors, icons and the transparency value are not published by
            // this method.
            UpdateResourceFromColorDictionary("ProgramThemeColor");
            UpdateResourceFromColorDictionary("ProgramTextColor");
            UpdateResourceFromColorDictionary("ProgramTextLightColor");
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
            UpdateResourceFromColorDictionary("ProgramDataGridColumnHeaderStyle");
            UpdateResourceFromColorDictionary("ProgramDataGridTypeLabelColor");
            UpdateResourceFromColorDictionary("ProgramDataGridSubHeaderColor");
            UpdateResourceFromColorDictionary("ProgramDataGridBorderColor");
            UpdateResourceFromColorDictionary("ProgramTabControlSelectedTabColor");
            UpdateResourceFromColorDictionary("ProgramTabControlInactiveTabColor");
            UpdateResourceFromColorDictionary("ProgramTabControlHoveringTabColor");
            UpdateResourceFromColorDictionary("ProgramDataGridHighlightColor");
        }

        /// <summary>
        /// Skips a key missing from the current dictionary instead of throwing. It stores the brush
        /// object itself, so the resource and the dictionary entry are one frozen instance.
        /// </summary>
        private static void UpdateResourceFromColorDictionary(string key)
        {
            if (CurrentModeColorDictionary.ContainsKey(key))
            {
                Application.Current.Resources[key] = CurrentModeColorDictionary[key];
            }
        }

        /// <summary>
        /// Looks the name up in the active mode only. A missing name yields
        /// System.Drawing.Color.FromArgb(0,0,0,0), fully transparent black, rather than an
        /// exception, and a null name throws ArgumentNullException from ContainsKey. The result is
        /// a converted value, so colours fetched earlier do not change after ChangeTheme; callers
        /// must ask again.
        /// </summary>
        public static System.Drawing.Color GetViewportColor(string name)
        {
            if (CurrentModeColorDictionary.ContainsKey(name))
            {
                return CurrentModeColorDictionary[name].Color.ToDrawingColor();
            }
            return System.Drawing.Color.FromArgb(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns null for an unknown name, so callers must check before using the result.
        /// InitializeThemes registers Pickbox, Null and AssignMaterial, each the same object in
        /// both modes.
        /// </summary>
        public static Cursor GetCustomCursor(string name)
        {
            if (CurrentModeCursorDictionary.ContainsKey(name))
            {
                return CurrentModeCursorDictionary[name];
            }
            return null;
        }

        /// <summary>
        /// Created when the class's static fields are initialized, independently of
        /// InitializeThemes. It is a public, writable field.
        /// </summary>
        public static IconControl iconControl = new IconControl();
    }
}
