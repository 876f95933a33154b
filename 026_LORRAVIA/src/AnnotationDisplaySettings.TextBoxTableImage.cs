/*
 * Holds the editable display options for three annotation kinds: text boxes, property tables and
 * images. Each property setter stores the value and raises a change notification only when the new
 * value differs, so assigning the same value again is silent. A new instance gets its font and
 * size defaults from init through its constructor, while the colours stay unset until
 * set_themed_colors is called. Clone builds a fresh instance and then lets copy_settings overwrite
 * those defaults. fromXML and toXML let the base class handle its fields first, then read and
 * write the same keys. buildTree lists the properties, in order, as nodes of an RFCPropertyTree.
 */
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Settings for a text box annotation. IFontProperty lets other code read and set the font name
    /// through get_font_name and set_font_name without knowing this type.
    /// </summary>
    public class AnnotationTextBoxDisplaySettings : AnnotationDisplaySettings, IFontProperty
    {
        private string _TextBoxFont;
        /// <summary>
        /// The second DisplayProperty argument repeats the property name, as it does on every
        /// property in this file, so renaming a property means updating that string too.
        /// </summary>
        [DisplayProperty("Font", "TextBoxFont")]
        [FontProperty]
        public string TextBoxFont { get => _TextBoxFont; set { if (_TextBoxFont != value) { _TextBoxFont = value; RaisePropertyChanged(nameof(TextBoxFont)); } } }

        private double _TextBoxFontSize;
        [DisplayProperty("Font Size", "TextBoxFontSize")]
        [SpinnerProperty]
        public double TextBoxFontSize { get => _TextBoxFontSize; set { if (_TextBoxFontSize != value) { _TextBoxFontSize = value; RaisePropertyChanged(nameof(TextBoxFontSize)); } } }

        private Color _TextBoxFontColor;
        /// <summary>
        /// None of the colour properties gets a value in init. Until set_themed_colors,
        /// copy_settings or fromXML runs, they hold default(Color), which is all channels zero,
        /// including alpha.
        /// </summary>
        [DisplayProperty("Font Colour", "TextBoxFontColor")]
        public Color TextBoxFontColor { get => _TextBoxFontColor; set { if (_TextBoxFontColor != value) { _TextBoxFontColor = value; RaisePropertyChanged(nameof(TextBoxFontColor)); } } }

        private Color _TextBoxBackgroundColor;
        [DisplayProperty("Background Colour", "TextBoxBackgroundColor")]
        public Color TextBoxBackgroundColor { get => _TextBoxBackgroundColor; set { if (_TextBoxBackgroundColor != value) { _TextBoxBackgroundColor = value; RaisePropertyChanged(nameof(TextBoxBackgroundColor)); } } }

        private Color _TextBoxBorder;
        [DisplayProperty("Border Colour", "TextBoxBorder")]
        public Color TextBoxBorder { get => _TextBoxBorder; set { if (_TextBoxBorder != value) { _TextBoxBorder = value; RaisePropertyChanged(nameof(TextBoxBorder)); } } }

        private double _TextBoxBorderThickness;
        [DisplayProperty("Border Thickness", "TextBoxBorderThickness")]
        [SpinnerProperty]
        public double TextBoxBorderThickness { get => _TextBoxBorderThickness; set { if (_TextBoxBorderThickness != value) { _TextBoxBorderThickness = value; RaisePropertyChanged(nameof(TextBoxBorderThickness)); } } }

        private double _TextBoxPadding;
        [DisplayProperty("Padding", "TextBoxPadding")]
        [SpinnerProperty]
        public double TextBoxPadding { get => _TextBoxPadding; set { if (_TextBoxPadding != value) { _TextBoxPadding = value; RaisePropertyChanged(nameof(TextBoxPadding)); } } }


        /// <summary>
        /// Passes the annotation type to the base class and then applies this class's size and font
        /// defaults. The colours are left for set_themed_colors.
        /// </summary>
        public AnnotationTextBoxDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        /// <summary>
        /// The constructor first applies the init defaults. copy_settings then overwrites all seven
        /// text box fields from the source, so the clone matches the source and keeps its
        /// annotationType.
        /// </summary>
        public override object Clone()
        {
            var newAnnotDispSettings = new AnnotationTextBoxDisplaySettings(annotationType);
            newAnnotDispSettings.copy_settings(this);
            return newAnnotDispSettings;
        }

        /// <summary>
        /// Does not call base.init and leaves the three colours at their defaults.
        /// </summary>
        protected override void init()
        {
            TextBoxFont = DEFAULT_FONT;
            TextBoxFontSize = 12;
            TextBoxBorderThickness = 1;
            TextBoxPadding = 3;
        }

        /// <summary>
        /// Dark mode gives white text and a white border on a black background, and light mode
        /// gives the reverse. For example, isDarkMode=true sets font White, background Black and
        /// border White. Font, size, thickness and padding are untouched.
        /// </summary>
        public override void set_themed_colors(bool isDarkMode)
        {
            TextBoxFontColor = isDarkMode ? Colors.White : Colors.Black;
            TextBoxBackgroundColor = isDarkMode ? Colors.Black : Colors.White;
            TextBoxBorder = isDarkMode ? Colors.White : Colors.Black;
        }

        public override void copy_settings(object otherObj)
        {
            // The cast uses as, so an argument that is not an EntityDisplaySettings reaches the
            // base as null. The text box fields are copied only when the source is itself an
            // AnnotationTextBoxDisplaySettings; otherwise they keep their current values.
            var otherEntDispSettings = otherObj as EntityDisplaySettings;
            base.copy_settings(otherEntDispSettings);

            if (otherEntDispSettings is AnnotationTextBoxDisplaySettings otherTextDispSettings)
            {
                TextBoxFontColor = otherTextDispSettings.TextBoxFontColor;
                TextBoxBackgroundColor = otherTextDispSettings.TextBoxBackgroundColor;
                TextBoxBorder = otherTextDispSettings.TextBoxBorder;
                TextBoxBorderThickness = otherTextDispSettings.TextBoxBorderThickness;
                TextBoxPadding = otherTextDispSettings.TextBoxPadding;
                TextBoxFont = otherTextDispSettings.TextBoxFont;
                TextBoxFontSize = otherTextDispSettings.TextBoxFontSize;
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Base fields are read first, then each text box key. The current value is passed
            // along with each key. The key strings must stay identical to the ones toXML writes,
            // or saved values will not be found.
            base.fromXML(xElement, xDoc);

            TextBoxBackgroundColor = xElement.Item("TextBoxBackgroundColor", TextBoxBackgroundColor);
            TextBoxFontColor = xElement.Item("TextBoxFontColor", TextBoxFontColor);
            TextBoxBorder = xElement.Item("TextBoxBorder", TextBoxBorder);
            TextBoxBorderThickness = xElement.Item("TextBoxBorderThickness", TextBoxBorderThickness);
            TextBoxPadding = xElement.Item("TextBoxPadding", TextBoxPadding);
            TextBoxFont = xElement.Item("TextBoxFont", TextBoxFont);
            TextBoxFontSize = xElement.Item("TextBoxFontSize", TextBoxFontSize);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Base fields are written onto the same element first, then the seven text box values.
            // The same element is returned.
            base.toXML(xElement, xDoc);

            xElement.Item("TextBoxBackgroundColor", TextBoxBackgroundColor);
            xElement.Item("TextBoxFontColor", TextBoxFontColor);
            xElement.Item("TextBoxBorder", TextBoxBorder);
            xElement.Item("TextBoxBorderThickness", TextBoxBorderThickness);
            xElement.Item("TextBoxPadding", TextBoxPadding);
            xElement.Item("TextBoxFont", TextBoxFont);
            xElement.Item("TextBoxFontSize", TextBoxFontSize);

            return xElement;
        }

        /// <summary>
        /// Builds a new tree rooted at this object and adds one node per property, in the order of
        /// these calls. The project argument is not used and base.buildTree is not called, so only
        /// these seven properties appear.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject a)
        {
            var propTree = new RFCPropertyTree(this);

            propTree.AddNodeToRoot(nameof(TextBoxFont));
            propTree.AddNodeToRoot(nameof(TextBoxFontSize));
            propTree.AddNodeToRoot(nameof(TextBoxFontColor));
            propTree.AddNodeToRoot(nameof(TextBoxBackgroundColor));
            propTree.AddNodeToRoot(nameof(TextBoxBorder));
            propTree.AddNodeToRoot(nameof(TextBoxBorderThickness));
            propTree.AddNodeToRoot(nameof(TextBoxPadding));

            return propTree;
        }

        /// <summary>
        /// get_font_name and set_font_name map IFontProperty onto TextBoxFont. set_font_name goes
        /// through the property setter, so it raises a change notification when the name differs.
        /// </summary>
        public string get_font_name()
        {
            return TextBoxFont;
        }

        public void set_font_name(string fontName)
        {
            TextBoxFont = fontName;
        }
    }


    /// <summary>
    /// Settings for a property table annotation. It follows the same pattern as the text box
    /// settings and adds a header background colour and a dock position.
    /// </summary>
    public class AnnotationPropertyTableDisplaySettings : AnnotationDisplaySettings, IFontProperty
    {
        /// <summary>
        /// Nine named positions plus None. Each member carries a display label and a file label
        /// through DescriptionWithFileLabel.
        /// </summary>
        public enum ePropertyTableDock
        {
            [DescriptionWithFileLabel("None", "None")]
            None,
            [DescriptionWithFileLabel("Top Left", "TopLeft")]
            TopLeft,
            [DescriptionWithFileLabel("Top Center", "TopCenter")]
            TopCenter,
            [DescriptionWithFileLabel("Top Right", "TopRight")]
            TopRight,
            [DescriptionWithFileLabel("Middle Left", "MiddleLeft")]
            MiddleLeft,
            [DescriptionWithFileLabel("Middle Center", "MiddleCenter")]
            MiddleCenter,
            [DescriptionWithFileLabel("Middle Right", "MiddleRight")]
            MiddleRight,
            [DescriptionWithFileLabel("Bottom Left", "BottomLeft")]
            BottomLeft,
            [DescriptionWithFileLabel("Bottom Center", "BottomCenter")]
            BottomCenter,
            [DescriptionWithFileLabel("Bottom Right", "BottomRight")]
            BottomRight
        }

        private string _PropertyTableFont;
        [DisplayProperty("Font", "PropertyTableFont")]
        [FontProperty]
        public string PropertyTableFont { get => _PropertyTableFont; set { if (_PropertyTableFont != value) { _PropertyTableFont = value; RaisePropertyChanged(nameof(PropertyTableFont)); } } }

        private double _PropertyTableFontSize;
        [DisplayProperty("Font Size", "PropertyTableFontSize")]
        [SpinnerProperty]
        public double PropertyTableFontSize { get => _PropertyTableFontSize; set { if (_PropertyTableFontSize != value) { _PropertyTableFontSize = value; RaisePropertyChanged(nameof(PropertyTableFontSize)); } } }

        private Color _PropertyTableFontColor;
        [DisplayProperty("Font Colour", "PropertyTableFontColor")]
        public Color PropertyTableFontColor { get => _PropertyTableFontColor; set { if (_PropertyTableFontColor != value) { _PropertyTableFontColor = value; RaisePropertyChanged(nameof(PropertyTableFontColor)); } } }

        private Color _PropertyTableBackgroundColor;
        [DisplayProperty("Background Colour", "PropertyTableBackgroundColor")]
        public Color PropertyTableBackgroundColor { get => _PropertyTableBackgroundColor; set { if (_PropertyTableBackgroundColor != value) { _PropertyTableBackgroundColor = value; RaisePropertyChanged(nameof(PropertyTableBackgroundColor)); } } }

        private Color _PropertyTableHeaderBackgroundColor;
        [DisplayProperty("Header Background Colour", "PropertyTableHeaderBackgroundColor")]
        public Color PropertyTableHeaderBackgroundColor { get => _PropertyTableHeaderBackgroundColor; set { if (_PropertyTableHeaderBackgroundColor != value) { _PropertyTableHeaderBackgroundColor = value; RaisePropertyChanged(nameof(PropertyTableHeaderBackgroundColor)); } } }

        private Color _PropertyTableBorder;
        [DisplayProperty("Border Lines Colour", "PropertyTableBorder")]
        public Color PropertyTableBorder { get => _PropertyTableBorder; set { if (_PropertyTableBorder != value) { _PropertyTableBorder = value; RaisePropertyChanged(nameof(PropertyTableBorder)); } } }

        private double _PropertyTableBorderThickness;
        [DisplayProperty("Border Thickness", "PropertyTableBorderThickness")]
        [SpinnerProperty]
        public double PropertyTableBorderThickness { get => _PropertyTableBorderThickness; set { if (_PropertyTableBorderThickness != value) { _PropertyTableBorderThickness = value; RaisePropertyChanged(nameof(PropertyTableBorderThickness)); } } }

        private double _PropertyTablePadding;
        [DisplayProperty("Padding", "PropertyTablePadding")]
        [SpinnerProperty]
        public double PropertyTablePadding { get => _PropertyTablePadding; set { if (_PropertyTablePadding != value) { _PropertyTablePadding = value; RaisePropertyChanged(nameof(PropertyTablePadding)); } } }

        private ePropertyTableDock _PropertyTableDock;
        [DisplayProperty("Dock", "PropertyTableDock")]
        [ComboProperty(typeof(ePropertyTableDock))]
        public ePropertyTableDock PropertyTableDock { get => _PropertyTableDock; set { if (_PropertyTableDock != value) { _PropertyTableDock = value; RaisePropertyChanged(nameof(PropertyTableDock)); } } }

        public AnnotationPropertyTableDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        /// <summary>
        /// Same construct-then-copy pattern as the text box settings: the init defaults are
        /// overwritten by copy_settings, which copies all nine table fields.
        /// </summary>
        public override object Clone()
        {
            var newAnnotDispSettings = new AnnotationPropertyTableDisplaySettings(annotationType);
            newAnnotDispSettings.copy_settings(this);
            return newAnnotDispSettings;
        }

        /// <summary>
        /// No base.init call. The four colour properties stay at default(Color) until they are
        /// themed, copied or loaded.
        /// </summary>
        protected override void init()
        {
            PropertyTableFont = DEFAULT_FONT;
            PropertyTableFontSize = 12;
            PropertyTableBorderThickness = 1;
            PropertyTablePadding = 3;
            PropertyTableDock = ePropertyTableDock.None;
        }

        /// <summary>
        /// The header background is Gray in dark mode and LightGray in light mode, so the header
        /// differs from the Black or White body background in both modes.
        /// </summary>
        public override void set_themed_colors(bool isDarkMode)
        {
            PropertyTableFontColor = isDarkMode ? Colors.White : Colors.Black;
            PropertyTableBackgroundColor = isDarkMode ? Colors.Black : Colors.White;
            PropertyTableHeaderBackgroundColor = isDarkMode ? Colors.Gray : Colors.LightGray;
            PropertyTableBorder = isDarkMode ? Colors.White : Colors.Black;
        }

        public override void copy_settings(object otherObj)
        {
            // The table fields are copied only when the source is the same settings type. Any
            // other EntityDisplaySettings source leaves these nine fields unchanged after the base
            // copy.
            var otherEntDispSettings = otherObj as EntityDisplaySettings;
            base.copy_settings(otherEntDispSettings);

            if (otherEntDispSettings is AnnotationPropertyTableDisplaySettings otherProperyTableDispSettings)
            {
                PropertyTableFontColor = otherProperyTableDispSettings.PropertyTableFontColor;
                PropertyTableBackgroundColor = otherProperyTableDispSettings.PropertyTableBackgroundColor;
                PropertyTableHeaderBackgroundColor = otherProperyTableDispSettings.PropertyTableHeaderBackgroundColor;
                PropertyTableBorder = otherProperyTableDispSettings.PropertyTableBorder;
                PropertyTableBorderThickness = otherProperyTableDispSettings.PropertyTableBorderThickness;
                PropertyTablePadding = otherProperyTableDispSettings.PropertyTablePadding;
                PropertyTableDock = otherProperyTableDispSettings.PropertyTableDock;
                PropertyTableFont = otherProperyTableDispSettings.PropertyTableFont;
                PropertyTableFontSize = otherProperyTableDispSettings.PropertyTableFontSize;
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xElement, xDoc);

            PropertyTableBackgroundColor = xElement.Item("PropertyTableBackgroundColor", PropertyTableBackgroundColor);
            PropertyTableHeaderBackgroundColor = xElement.Item("PropertyTableHeaderBackgroundColor", PropertyTableHeaderBackgroundColor);
            PropertyTableFontColor = xElement.Item("PropertyTableFontColor", PropertyTableFontColor);
            PropertyTableBorder = xElement.Item("PropertyTableBorder", PropertyTableBorder);
            PropertyTableBorderThickness = xElement.Item("PropertyTableBorderThickness", PropertyTableBorderThickness);
            PropertyTablePadding = xElement.Item("PropertyTablePadding", PropertyTablePadding);
            PropertyTableDock = xElement.Item<ePropertyTableDock>("PropertyTableDock", PropertyTableDock);
            PropertyTableFont = xElement.Item("PropertyTableFont", PropertyTableFont);
            PropertyTableFontSize = xElement.Item("PropertyTableFontSize", PropertyTableFontSize);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Keys are written in a different order from fromXML, with the font keys earlier here.
            // Each key written still matches one that fromXML reads.
            base.toXML(xElement, xDoc);

            xElement.Item("PropertyTableBackgroundColor", PropertyTableBackgroundColor);
            xElement.Item("PropertyTableHeaderBackgroundColor", PropertyTableHeaderBackgroundColor);
            xElement.Item("PropertyTableFontColor", PropertyTableFontColor);
            xElement.Item("PropertyTableFont", PropertyTableFont);
            xElement.Item("PropertyTableFontSize", PropertyTableFontSize);
            xElement.Item("PropertyTableBorder", PropertyTableBorder);
            xElement.Item("PropertyTableBorderThickness", PropertyTableBorderThickness);
            xElement.Item("PropertyTablePadding", PropertyTablePadding);
            xElement.Item("PropertyTableDock", PropertyTableDock);

            return xElement;
        }

        /// <summary>
        /// Adds all nine table properties in the order of these calls, with Dock last. The project
        /// argument is not used and no base nodes are added.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject a)
        {
            var propTree = new RFCPropertyTree(this);

            propTree.AddNodeToRoot(nameof(PropertyTableFont));
            propTree.AddNodeToRoot(nameof(PropertyTableFontSize));
            propTree.AddNodeToRoot(nameof(PropertyTableFontColor));
            propTree.AddNodeToRoot(nameof(PropertyTableBackgroundColor));
            propTree.AddNodeToRoot(nameof(PropertyTableHeaderBackgroundColor));
            propTree.AddNodeToRoot(nameof(PropertyTableBorder));
            propTree.AddNodeToRoot(nameof(PropertyTableBorderThickness));
            propTree.AddNodeToRoot(nameof(PropertyTablePadding));
            propTree.AddNodeToRoot(nameof(PropertyTableDock));

            return propTree;
        }

        /// <summary>
        /// get_font_name and set_font_name map IFontProperty onto PropertyTableFont. The setter
        /// path raises a change notification only for a different name.
        /// </summary>
        public string get_font_name()
        {
            return PropertyTableFont;
        }

        public void set_font_name(string fontName)
        {
            PropertyTableFont = fontName;
        }
    }


    /// <summary>
    /// Image annotation settings. They extend the polyline settings with alpha blending and give
    /// line thickness a border thickness label.
    /// </summary>
    public class AnnotationImageDisplaySettings : AnnotationPolylineDisplaySettings
    {
        private bool _AlphaBlend;
        /// <summary>
        /// buildTree shows AlphaBlendPercentage only while this flag is true.
        /// </summary>
        [DisplayProperty("Alpha Blend", "AlphaBlend")]
        [ResettingProperty]
        public bool AlphaBlend { get => _AlphaBlend; set { if (_AlphaBlend != value) { _AlphaBlend = value; RaisePropertyChanged(nameof(AlphaBlend)); } } }

        private double _AlphaBlendPercentage;
        /// <summary>
        /// Defaults to 50 in init. It is copied and saved whether or not AlphaBlend is on.
        /// </summary>
        [DisplayProperty("Blend Percentage", "AlphaBlendPercentage")]
        public double AlphaBlendPercentage { get => _AlphaBlendPercentage; set { if (_AlphaBlendPercentage != value) { _AlphaBlendPercentage = value; RaisePropertyChanged(nameof(AlphaBlendPercentage)); } } }

        /// <summary>
        /// Redeclares lineThickness over the inherited _lineThickness field. It carries a Border
        /// Thickness label, a [0,inf) range string and a length unit, and the setter notifies only
        /// on an actual change.
        /// </summary>
        [DisplayProperty("Border Thickness", "[0,inf)", Unit.UnitType.LENGTH, nameof(lineThickness))]
        public double lineThickness
        {
            get => _lineThickness;
            set
            {
                if (_lineThickness != value)
                {
                    _lineThickness = value;
                    RaisePropertyChanged(nameof(lineThickness));
                }
            }
        }

        public AnnotationImageDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        public override object Clone()
        {
            var newAnnotDispSettings = new AnnotationImageDisplaySettings(annotationType);
            newAnnotDispSettings.copy_settings(this);
            return newAnnotDispSettings;
        }

        protected override void init()
        {
            // base.init runs first so the polyline defaults are in place before this override sets
            // lineThickness to 0 and adds the blend defaults. Reversing the order would let the
            // base overwrite values set here.
            base.init();
            AlphaBlend = false;
            AlphaBlendPercentage = 50;
            lineThickness = 0;
        }

        public override void copy_settings(object otherObj)
        {
            var otherEntDispSettings = otherObj as EntityDisplaySettings;
            // Only the two blend fields are copied here. Everything else is left to
            // base.copy_settings.
            base.copy_settings(otherEntDispSettings);

            if (otherEntDispSettings is AnnotationImageDisplaySettings otherEntDispSettingsGroup)
            {
                AlphaBlendPercentage = otherEntDispSettingsGroup.AlphaBlendPercentage;
                AlphaBlend = otherEntDispSettingsGroup.AlphaBlend;
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // The two blend keys are read after the base fields and must match the keys written in
            // toXML.
            base.fromXML(xElement, xDoc);
            AlphaBlendPercentage = xElement.Item("AlphaBlendPercentage", AlphaBlendPercentage);
            AlphaBlend = xElement.Item("AlphaBlend", AlphaBlend);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            xElement.Item("AlphaBlendPercentage", AlphaBlendPercentage);
            xElement.Item("AlphaBlend", AlphaBlend);
            return xElement;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // Starts from the polyline tree and appends AlphaBlend. The percentage node is added
            // only when AlphaBlend is true at build time, so a tree built while it is false has no
            // percentage row until it is rebuilt. These names are string literals, unlike the
            // nameof calls above, so a rename must be made here by hand.
            var propTree = base.buildTree(proj);
            propTree.AddNodeToRoot("AlphaBlend");
            if (AlphaBlend)
            {
                propTree.AddNodeToRoot("AlphaBlendPercentage");
            }
            return propTree;
        }
    }
}
