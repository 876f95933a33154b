/*
 * Holds the global view options for displayed surface results as change-notifying properties that
 * a property grid can show. These cover four named surface colours, the result-label font, the
 * sliding arrow, outline thicknesses, external transparency and visibility toggles. Each setter
 * stores the value and calls RaisePropertyChanged only when it differs, and linked properties (the
 * font name pair and the three transparency views) also raise notifications for each other.
 * restore_default sets the defaults through those setters, toXML and fromXML move the values to
 * and from an XObjectElement by key, and CopyFrom copies them from another instance.
 * update_font_colour swaps the label colour between the black and white theme defaults, so it must
 * run after that colour is set or loaded.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using Scenes;
using System.ComponentModel;
using System.Windows.Media;
using static LORRAVIA.InfoFile;

namespace Slide3
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid expand this object into its own properties;
    /// the Category and DisplayName attributes below set the group and labels shown there.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("Global View Options")]
    public class SurfaceResultDisplayData : ViewOptionsBase, IHasSceneSettings
    {
        /// <summary>
        /// Built in the constructor over this instance and exposed through Applier; it is still
        /// null while restore_default runs inside the constructor.
        /// </summary>
        private ReflectionSceneAttributeHelper<SurfaceResultDisplayData> _applier;        
        private Color _bishopDisplayColour;
        private Color _gleDisplayColour;
        private Color _janbuDisplayColour;
        private Color _spencerDisplayColour;
        /// <summary>
        /// Only compared in the FOSFontType setter; the getter rebuilds the family from
        /// _fosFontTypeStr, which is the value stored and serialized.
        /// </summary>
        private FontFamily _fosFontType;
        private string _fosFontTypeStr;
        private Color _fosFontColor;
        private FontSizeType _fosFontSize;
        private bool _showFOSLabel;
        private bool _showSlidingArrow;
        private bool _showLinesToCOR;
        private bool _showBoltColumnForce;
        private bool _showColumnBaseGrid;
        private double _modelOffset;
        private bool _drawMaterialColors;
        private double _externalTransparency = 0.15;
        private bool _displayAsInset;
        private bool _hideRelatedExternalCut;
        private double _innerOutlineThickness;
        private double _outerOutlineThickness;
        private FontSizeType _slidingArrowSize;
        private Color _slidingArrowColour;
        /// <summary>
        /// Theme defaults for the result-label colour, black for the default theme and white for
        /// the dark one, converted to media colours; FontIsDefault and update_font_colour compare
        /// against them.
        /// </summary>
        public static Color DEFAULT_FONT_COLOR = System.Drawing.Color.Black.ToMediaColor();
        public static Color DEFAULT_DARKMODE_FONT_COLOR = System.Drawing.Color.White.ToMediaColor();
        private bool _hideFailureSurfaceTop;
 
        /// <summary>
        /// The transparency and two thickness fields are preset to the same values restore_default
        /// assigns, so those three setters see no change there and raise nothing. restore_default
        /// fills in the rest through the setters. update_font_colour runs last, so the black label
        /// colour just set is checked against the theme defaults.
        /// </summary>
        public SurfaceResultDisplayData()
        {
            _externalTransparency = 0.15;
            _innerOutlineThickness = 5;
            _outerOutlineThickness = 10;
            restore_default();

            _applier = new ReflectionSceneAttributeHelper<SurfaceResultDisplayData>(this, false);

            update_font_colour();
        }

        /// <summary>
        /// Assigns through the setters, so only values that differ raise notifications. Colours are
        /// rebuilt with Color.FromArgb from their four channels. The font is copied through
        /// FOSFontTypeStr, which also drives FOSFontType. A null other throws
        /// NullReferenceException on the first read.
        /// </summary>
        public void CopyFrom(SurfaceResultDisplayData other)
        {
            BishopDisplayColour = Color.FromArgb(
                other.BishopDisplayColour.A, other.BishopDisplayColour.R, 
                other.BishopDisplayColour.G, other.BishopDisplayColour.B);
            GLEDisplayColour = Color.FromArgb(
                other.GLEDisplayColour.A, other.GLEDisplayColour.R,
                other.GLEDisplayColour.G, other.GLEDisplayColour.B);
            JanbuDisplayColour = Color.FromArgb(
                other.JanbuDisplayColour.A, other.JanbuDisplayColour.R,
                other.JanbuDisplayColour.G, other.JanbuDisplayColour.B);
            SpencerDisplayColour = Color.FromArgb(
                other.SpencerDisplayColour.A, other.SpencerDisplayColour.R,
                other.SpencerDisplayColour.G, other.SpencerDisplayColour.B);
            ShowFOSLabel = other.ShowFOSLabel;
            ShowSlidingArrow = other.ShowSlidingArrow;
            ShowLinesToCOR = other.ShowLinesToCOR;
            ShowColumnBaseGrid = other.ShowColumnBaseGrid;
            ModelOffset = other.ModelOffset;
            DrawMaterialColors = other.DrawMaterialColors;
            ExternalTransparency = other.ExternalTransparency;
            InnerOutlineThickness = other.InnerOutlineThickness;
            OuterOutlineThickness = other.OuterOutlineThickness;
            DisplayAsInset = other.DisplayAsInset;
            FOSFontTypeStr = other.FOSFontTypeStr;
            FOSFontColor = Color.FromArgb(
                other.FOSFontColor.A, other.FOSFontColor.R,
                other.FOSFontColor.G, other.FOSFontColor.B);
            FOSFontSize = other.FOSFontSize;
            SlidingArrowSize = other.SlidingArrowSize;
            SlidingArrowColour = Color.FromArgb(
                other.SlidingArrowColour.A, other.SlidingArrowColour.R,
                other.SlidingArrowColour.G, other.SlidingArrowColour.B);
            HideFailureSurfaceTop = other.HideFailureSurfaceTop;
        }

        /// <summary>
        /// Exposes the helper built in the constructor as the IHasSceneSettings applier.
        /// </summary>
        public ISceneSettingsApplier Applier
        {
            get { return _applier; }
        }

        /// <summary>
        /// This property carries SceneAttribute(true), as do the other colour, font, toggle and
        /// transparency properties. ModelOffset, DrawMaterialColors, HideFailureSurfaceTop and
        /// FOSFontType do not.
        /// </summary>
        [SceneAttribute(true)]
        public Color BishopDisplayColour
        {
            get => _bishopDisplayColour;
            set
            {
                if (_bishopDisplayColour != value)
                {
                    _bishopDisplayColour = value;
                    RaisePropertyChanged(nameof(BishopDisplayColour));
                }
            }
        }

        [SceneAttribute(true)]
        public Color GLEDisplayColour
        {
            get => _gleDisplayColour;
            set
            {
                if (_gleDisplayColour != value)
                {
                    _gleDisplayColour = value;
                    RaisePropertyChanged(nameof(GLEDisplayColour));
                }
            }
        }

        [SceneAttribute(true)]
        public Color JanbuDisplayColour
        {
            get => _janbuDisplayColour;
            set
            {
                if (_janbuDisplayColour != value)
                {
                    _janbuDisplayColour = value;
                    RaisePropertyChanged(nameof(JanbuDisplayColour));
                }
            }
        }

        [SceneAttribute(true)]
        public Color SpencerDisplayColour
        {
            get => _spencerDisplayColour;
            set
            {
                if (_spencerDisplayColour != value)
                {
                    _spencerDisplayColour = value;
                    RaisePropertyChanged(nameof(SpencerDisplayColour));
                }
            }
        }

        /// <summary>
        /// The getter builds a new FontFamily from FOSFontTypeStr on every read, so the string is
        /// the one stored form. The setter compares against the family last assigned here, stores
        /// that family's ToString() text as the name, and raises both properties so bindings to
        /// either refresh.
        /// </summary>
        public FontFamily FOSFontType
        {
            get => new FontFamily(FOSFontTypeStr);
            set
            {
                if (_fosFontType != value)
                {
                    _fosFontType = value;
                    _fosFontTypeStr = _fosFontType.ToString();

                    RaisePropertyChanged(nameof(FOSFontType));
                    RaisePropertyChanged(nameof(FOSFontTypeStr));
                }
            }
        }

        /// <summary>
        /// Changing the name also raises FOSFontType, because that getter derives its value from
        /// this string. Default "Arial" is set in restore_default.
        /// </summary>
        [SceneAttribute(true)]
        public string FOSFontTypeStr
        {
            get => _fosFontTypeStr;
            set
            {
                if (_fosFontTypeStr != value)
                {
                    _fosFontTypeStr = value;

                    RaisePropertyChanged(nameof(FOSFontTypeStr));
                    RaisePropertyChanged(nameof(FOSFontType));
                }
            }
        }

        /// <summary>
        /// FontIsDefault compares this against the two theme defaults; a colour equal to neither is
        /// never replaced by update_font_colour.
        /// </summary>
        [SceneAttribute(true)]
        public Color FOSFontColor
        {
            get => _fosFontColor;
            set
            {
                if (_fosFontColor != value)
                {
                    _fosFontColor = value;
                    RaisePropertyChanged(nameof(FOSFontColor));
                }
            }
        }

        [SceneAttribute(true)]
        public FontSizeType FOSFontSize
        {
            get => _fosFontSize;
            set
            {
                if (_fosFontSize != value)
                {
                    _fosFontSize = value;
                    RaisePropertyChanged(nameof(FOSFontSize));
                }
            }
        }

        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Show Result Label")]
        public bool ShowFOSLabel
        {
            get => _showFOSLabel;
            set
            {
                if (_showFOSLabel != value)
                {
                    _showFOSLabel = value;
                    RaisePropertyChanged(nameof(ShowFOSLabel));
                }
            }
        }

        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Sliding Direction Arrow")]
        public bool ShowSlidingArrow
        {
            get => _showSlidingArrow;
            set
            {
                if (_showSlidingArrow != value)
                {
                    _showSlidingArrow = value;
                    RaisePropertyChanged(nameof(ShowSlidingArrow));
                }
            }
        }

        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Lines to Center of Rotation")]
        public bool ShowLinesToCOR
        {
            get => _showLinesToCOR;
            set
            {
                if (_showLinesToCOR != value)
                {
                    _showLinesToCOR = value;
                    RaisePropertyChanged(nameof(ShowLinesToCOR));
                }
            }
        }

        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Show Bolt Column Force")]
        public bool ShowBoltColumnForce
        {
            get => _showBoltColumnForce;
            set
            {
                if (_showBoltColumnForce != value)
                {
                    _showBoltColumnForce = value;
                    RaisePropertyChanged(nameof(ShowBoltColumnForce));
                }
            }
        }

        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Show Column Bases")]
        public bool ShowColumnBaseGrid
        {
            get => _showColumnBaseGrid;
            set
            {
                if (_showColumnBaseGrid != value)
                {
                    _showColumnBaseGrid = value;
                    RaisePropertyChanged(nameof(ShowColumnBaseGrid));
                }
            }
        }

        /// <summary>
        /// Uses the RaisePropertyChanged overload that also passes the old and new values, so a
        /// change from 0 to 2.5 hands listeners both 0 and 2.5.
        /// </summary>
        [Category("Global View Options"), DisplayName("Model Offset")]
        public double ModelOffset
        {
            get => _modelOffset;
            set
            {
                if (_modelOffset != value)
                {
                    double oldVal = _modelOffset;
                    _modelOffset = value;
                    RaisePropertyChanged(nameof(ModelOffset), oldVal, value);
                }
            }
        }

        [Category("Global View Options"), DisplayName("Draw Material Colors on Model")]
        public bool DrawMaterialColors
        {
            get => _drawMaterialColors;
            set
            {
                if (_drawMaterialColors != value)
                {
                    _drawMaterialColors = value;
                    RaisePropertyChanged(nameof(DrawMaterialColors));
                }
            }
        }

        /// <summary>
        /// The stored fraction. ExternalTransparencyDisplay is 1 minus it, and
        /// ExternalTransparencyPercent is that times 100, so the default 0.15 appears as 0.85 and
        /// 85. A change here raises ExternalTransparency and ExternalTransparencyPercent.
        /// </summary>
        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("External Volume Transparency")]
        public double ExternalTransparency
        {
            get => _externalTransparency;
            set
            {
                if (_externalTransparency != value)
                {
                    _externalTransparency = value;
                    RaisePropertyChanged(nameof(ExternalTransparency));
                    RaisePropertyChanged(nameof(ExternalTransparencyPercent));
                }
            }
        }

        /// <summary>
        /// Derived entirely from ExternalTransparencyDisplay. Setting 60 compares 0.6 with the
        /// current display value, then sets the display to 0.6, which stores 1.0 - 0.6 = 0.4 in
        /// _externalTransparency.
        /// </summary>
        [SceneAttribute(true)]
        public double ExternalTransparencyPercent
        {
            get => ExternalTransparencyDisplay * 100.0;
            set
            {
                if( ExternalTransparencyDisplay != value/100.0 )
                {
                    ExternalTransparencyDisplay = value / 100.0;
                    RaisePropertyChanged(nameof(ExternalTransparencyPercent));
                }
            }
        }


        /// <summary>
        /// Inverts on write: setting 0.7 stores 1.0 - 0.7 = 0.3 and raises all three transparency
        /// views, so any of them can be bound.
        /// </summary>
        [SceneAttribute(true)]
        public double ExternalTransparencyDisplay
        {
            get => 1 - _externalTransparency;
            set
            {
                if ( _externalTransparency != 1.0 - value )
                {
                    _externalTransparency = 1.0 - value;
                    RaisePropertyChanged(nameof(ExternalTransparencyDisplay));
                    RaisePropertyChanged(nameof(ExternalTransparency));
                    RaisePropertyChanged(nameof(ExternalTransparencyPercent));
                }
            }
        }

        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Display Geometry As Inset")]
        public bool DisplayAsInset
        {
            get => _displayAsInset;
            set
            {
                if (_displayAsInset != value)
                {
                    _displayAsInset = value;
                    RaisePropertyChanged(nameof(DisplayAsInset));
                }
            }
        }

        /// <summary>
        /// Its grid label is "Show Only Global Minimum Surface", but it is serialized under the key
        /// "HideRelatedExternalCut".
        /// </summary>
        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Show Only Global Minimum Surface")]
        public bool HideRelatedExternalCut
        {
            get => _hideRelatedExternalCut;
            set
            {
                if (_hideRelatedExternalCut != value)
                {
                    _hideRelatedExternalCut = value;
                    RaisePropertyChanged(nameof(HideRelatedExternalCut));
                }
            }
        }

        /// <summary>
        /// Defaults to 5, and the outer outline to 10; both are set in the constructor and again in
        /// restore_default.
        /// </summary>
        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Inner Outline Thickness")]
        public double InnerOutlineThickness
        {
            get => _innerOutlineThickness;
            set
            {
                if (_innerOutlineThickness != value)
                {
                    _innerOutlineThickness = value;
                    RaisePropertyChanged(nameof(InnerOutlineThickness));                    
                }
            }
        }

        [SceneAttribute(true)]
        [Category("Global View Options"), DisplayName("Outer Outline Thickness")]
        public double OuterOutlineThickness
        {
            get => _outerOutlineThickness;
            set
            {
                if (_outerOutlineThickness != value)
                {
                    _outerOutlineThickness = value;
                    RaisePropertyChanged(nameof(OuterOutlineThickness));                    
                }
            }
        }

        /// <summary>
        /// Shares the FontSizeType enum with FOSFontSize; fromXML reads it back with an explicit
        /// Item&lt;FontSizeType&gt; call.
        /// </summary>
        [SceneAttribute(true)]
        public FontSizeType SlidingArrowSize
        {
            get => _slidingArrowSize;
            set
            {
                if (_slidingArrowSize != value)
                {
                    _slidingArrowSize = value;
                    RaisePropertyChanged(nameof(SlidingArrowSize));
                }
            }
        }

        [SceneAttribute(true)]
        public Color SlidingArrowColour
        {
            get => _slidingArrowColour;
            set
            {
                if (_slidingArrowColour != value)
                {
                    _slidingArrowColour = value;
                    RaisePropertyChanged(nameof(SlidingArrowColour));
                }
            }
        }

        [Category("Global View Options"), DisplayName("Hide Failure Surface Top")]
        public bool HideFailureSurfaceTop
        {
            get => _hideFailureSurfaceTop;
            set
            {
                if (_hideFailureSurfaceTop != value)
                {
                    _hideFailureSurfaceTop = value;
                    RaisePropertyChanged(nameof(HideFailureSurfaceTop));
                }
            }
        }

        /// <summary>
        /// True when the label colour is the default for the given theme: black when
        /// is_default_theme is true, white when it is false. For example, a white colour with
        /// is_default_theme true returns false.
        /// </summary>
        public bool FontIsDefault(bool is_default_theme)
        {
            return (is_default_theme && _fosFontColor == DEFAULT_FONT_COLOR) || (!is_default_theme && _fosFontColor == DEFAULT_DARKMODE_FONT_COLOR);
        }

        /// <summary>
        /// Goes through the setters, so each value that changes raises its notification. Colours
        /// are fully opaque ARGB values. The label font becomes black Arial at Regular size, and
        /// the sliding arrow uses the same black at Regular size.
        /// </summary>
        public void restore_default()
        {
            ShowFOSLabel = false;
            ShowSlidingArrow = false;
            ShowLinesToCOR = false;
            ShowBoltColumnForce = false;
            ShowColumnBaseGrid = false;
            DrawMaterialColors = false;
            HideFailureSurfaceTop = false;

            BishopDisplayColour = Color.FromArgb(255, 255, 0, 128);
            ExternalTransparency = 0.15;
            InnerOutlineThickness = 5;
            OuterOutlineThickness = 10;

            GLEDisplayColour = Color.FromArgb(255, 3, 207, 252);
            JanbuDisplayColour = Color.FromArgb(255, 161, 102, 255);
            SpencerDisplayColour = Color.FromArgb(255, 250, 155, 82);

            FOSFontColor = DEFAULT_FONT_COLOR;
            FOSFontTypeStr = "Arial";
            FOSFontSize = FontSizeType.Regular;
            SlidingArrowSize = FontSizeType.Regular;
            SlidingArrowColour = DEFAULT_FONT_COLOR;
            DisplayAsInset = false;
            HideRelatedExternalCut = false;
        }

        /// <summary>
        /// Writes each option under a fixed key and returns the same element it was given. The
        /// Bishop colour goes under "DisplayColor" and ShowSlidingArrow under its nameof text.
        /// Renaming that property or changing any key alters what is written, and the keys must
        /// match the ones fromXML reads.
        /// </summary>
        public XObjectElement toXML( XObjectElement xSurfaceDisplayOptions, XDocumentWithMetadata xDoc )
        {
            xSurfaceDisplayOptions.Item( "DisplayColor", BishopDisplayColour );
            
            xSurfaceDisplayOptions.Item( "GLEDisplayColour", GLEDisplayColour );
            xSurfaceDisplayOptions.Item( "JanbuDisplayColour", JanbuDisplayColour );
            xSurfaceDisplayOptions.Item( "SpencerDisplayColour", SpencerDisplayColour );

            xSurfaceDisplayOptions.Item( "ShowFOSLabel", ShowFOSLabel );
            xSurfaceDisplayOptions.Item( nameof(ShowSlidingArrow), ShowSlidingArrow );
            xSurfaceDisplayOptions.Item( "ShowLinesToCOR", ShowLinesToCOR );
            xSurfaceDisplayOptions.Item( "ShowColumnBaseGrid", ShowColumnBaseGrid );
            xSurfaceDisplayOptions.Item( "ModelOffset", ModelOffset );
            xSurfaceDisplayOptions.Item( "DrawMaterialColors", DrawMaterialColors );
            xSurfaceDisplayOptions.Item( "ExternalTransparency", ExternalTransparency );
            xSurfaceDisplayOptions.Item( "InnerOutlineThickness", InnerOutlineThickness );
            xSurfaceDisplayOptions.Item( "OuterOutlineThickness", OuterOutlineThickness );
            xSurfaceDisplayOptions.Item( "DisplayAsInset", DisplayAsInset );
            xSurfaceDisplayOptions.Item( "FOSFontTypeStr", FOSFontTypeStr );
            xSurfaceDisplayOptions.Item( "FOSFontColor", FOSFontColor );
            xSurfaceDisplayOptions.Item( "FOSFontSize", FOSFontSize );
            xSurfaceDisplayOptions.Item( "SlidingArrowSize", SlidingArrowSize );
            xSurfaceDisplayOptions.Item( "SlidingArrowColour", SlidingArrowColour );
            xSurfaceDisplayOptions.Item( "HideFailureSurfaceTop", HideFailureSurfaceTop );
            xSurfaceDisplayOptions.Item( "HideRelatedExternalCut", HideRelatedExternalCut );
            xSurfaceDisplayOptions.Item( "ShowBoltColumnForce", ShowBoltColumnForce );

            return xSurfaceDisplayOptions;
        }

        /// <summary>
        /// A null element leaves every option unchanged. Each read passes the option's current
        /// value along with its key and assigns the result through the setter, so only values that
        /// differ raise notifications. The keys mirror those in toXML.
        /// </summary>
        public void fromXML( XObjectElement xSurfaceDisplayOptions, XDocumentWithMetadata xDoc = null )
        {
            if (xSurfaceDisplayOptions is null)
            {
                return;
            }
            BishopDisplayColour = xSurfaceDisplayOptions.Item( "DisplayColor", BishopDisplayColour);

            GLEDisplayColour = xSurfaceDisplayOptions.Item( "GLEDisplayColour", GLEDisplayColour);
            JanbuDisplayColour = xSurfaceDisplayOptions.Item( "JanbuDisplayColour", JanbuDisplayColour);
            SpencerDisplayColour = xSurfaceDisplayOptions.Item( "SpencerDisplayColour", SpencerDisplayColour);

            ShowFOSLabel = xSurfaceDisplayOptions.Item( "ShowFOSLabel", ShowFOSLabel);
            ShowSlidingArrow = xSurfaceDisplayOptions.Item( nameof(ShowSlidingArrow), ShowSlidingArrow);
            ShowLinesToCOR = xSurfaceDisplayOptions.Item( "ShowLinesToCOR", ShowLinesToCOR);
            ShowColumnBaseGrid = xSurfaceDisplayOptions.Item( "ShowColumnBaseGrid", ShowColumnBaseGrid);
            ModelOffset = xSurfaceDisplayOptions.Item( "ModelOffset", ModelOffset);
            DrawMaterialColors = xSurfaceDisplayOptions.Item( "DrawMaterialColors", DrawMaterialColors);
            ExternalTransparency = xSurfaceDisplayOptions.Item( "ExternalTransparency", ExternalTransparency);
            InnerOutlineThickness = xSurfaceDisplayOptions.Item( "InnerOutlineThickness", InnerOutlineThickness);
            OuterOutlineThickness = xSurfaceDisplayOptions.Item( "OuterOutlineThickness", OuterOutlineThickness);
            DisplayAsInset = xSurfaceDisplayOptions.Item( "DisplayAsInset", DisplayAsInset);

            FOSFontTypeStr = xSurfaceDisplayOptions.Item( "FOSFontTypeStr", FOSFontTypeStr);
            FOSFontColor = xSurfaceDisplayOptions.Item( "FOSFontColor", FOSFontColor);
            FOSFontSize = xSurfaceDisplayOptions.Item<FontSizeType>( "FOSFontSize", FOSFontSize);

            // Runs right after the label colour is read, so a stored theme default is matched
            // against the running theme; placed before the FOSFontColor read, it would check the
            // previous colour instead.
            update_font_colour();

            SlidingArrowSize = xSurfaceDisplayOptions.Item<FontSizeType>( "SlidingArrowSize", SlidingArrowSize);
            SlidingArrowColour = xSurfaceDisplayOptions.Item( "SlidingArrowColour", SlidingArrowColour);

            HideFailureSurfaceTop = xSurfaceDisplayOptions.Item( "HideFailureSurfaceTop", HideFailureSurfaceTop);
            HideRelatedExternalCut = xSurfaceDisplayOptions.Item( "HideRelatedExternalCut", HideRelatedExternalCut);
            ShowBoltColumnForce = xSurfaceDisplayOptions.Item( "ShowBoltColumnForce", ShowBoltColumnForce);
        }

        /// <summary>
        /// Chooses the theme to compare against: the current one normally, the other one while
        /// ThemeControl.ThemeChanging is set. If the label colour equals that theme's default, it
        /// is reset to the default of the theme IsCurrentThemeDefault() reports. For example,
        /// during a change with IsCurrentThemeDefault() false, the flag flips to true, a black
        /// colour matches, and it becomes white. Outside a change, the match and the new value are
        /// the same theme's default, so the assignment changes nothing.
        /// </summary>
        public void update_font_colour()
        {
            bool is_current_theme_default = ThemeControl.IsCurrentThemeDefault();
            if( ThemeControl.ThemeChanging ) is_current_theme_default = !is_current_theme_default;

            if (FontIsDefault(is_current_theme_default))
            {
                FOSFontColor = ThemeControl.IsCurrentThemeDefault() ? DEFAULT_FONT_COLOR : DEFAULT_DARKMODE_FONT_COLOR;
                return;
            }
        }
    }
}
