/*
 * Holds the user-editable display options for 2D annotations and stores them as XML. It also has a
 * helper that loads and saves a flat file of name/value preferences. Preferences2D reads an XML
 * file under appDataPath into a string-keyed dictionary, and writes the dictionary back under a
 * root element named by headerString. The settings classes form one chain from
 * AnnotationPolylineDisplaySettings down through arrow, labeled and dimension variants. Each level
 * overrides init, set_themed_colors, copy_settings, fromXML, toXML and buildTree by calling the
 * base version first and then handling its own properties. Every property setter raises a change
 * notification only when the value actually differs, and each concrete Clone builds a fresh
 * instance of the same type and copies settings into it.
 */
#region Imported Libraries
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

using LORRAVIA.Unit;
#endregion

namespace LORRAVIA
{
    /// <summary>
    /// Static helper pair for a flat preferences file: loading turns each child element of the root
    /// into one dictionary entry, and saving writes one child element per dictionary key.
    /// </summary>
    public static class Preferences2D
    {
        /// <summary>
        /// When the file is absent, settings is left untouched. Each child element of the root
        /// becomes one entry keyed by its local name and holding the element text as a string, so
        /// callers must convert numbers or colors themselves.
        /// </summary>
        public static void LoadLORRAVIAPropertyDefaults(IRFCProperty property, IStagedProject proj, Dictionary<string, object> settings, string fileName, string appDataPath, string headerString)
        {
            // Joins folder and file name with a backslash; for example appDataPath "C:\Data" and
            // fileName "prefs.xml" give "C:\Data\prefs.xml".
            var preferencesPath2D = string.Join("\\", new string[] { appDataPath, fileName });
            if (System.IO.File.Exists(preferencesPath2D))
            {
                XDocument xDoc = null;
                try
                {
                    bool hadIssues = false;
                    // Parse failures only set hadIssues instead of throwing, so a malformed file
                    // yields no entries and the dictionary stays as it was.
                    try
                    {
                        xDoc = XDocument.Load(preferencesPath2D);
                    }
                    catch (Exception)
                    {
                        hadIssues = true;
                    }

                    if (!hadIssues)
                    {
                        // Looks up the root by headerString; a file written under a different
                        // header gives a null root here, and any exception that follows is
                        // absorbed by the outer catch.
                        var root = xDoc.Element(headerString);
                        foreach (XObjectElement element in new XObjectElement(root).ObjectElements())
                        {
                            // Dictionary.Add throws on a key that is already present, so settings
                            // should arrive without these keys; at the first duplicate the loop
                            // stops and the outer catch keeps only the entries added before it.
                            settings.Add(element.Name.LocalName, element.Value);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes every entry of settings as a child element under a root named headerString,
        /// replacing any earlier file at that path. All exceptions are swallowed, so a failed save
        /// gives no signal to the caller.
        /// </summary>
        public static void SaveLORRAVIAPropertyDefaults(IRFCProperty property, IStagedProject proj, Dictionary<string, object> settings, string fileName, string appDataPath, string headerString)
        {
            property.buildTree(proj);

            var preferencesPath2D = string.Join("\\", new string[] { appDataPath, fileName });
            try
            {
                // File.Create creates the file or truncates an existing one to zero length, so
                // from this point the old contents are gone even if a later step fails.
                using (var fs = Alphaleonis.Win32.Filesystem.File.Create(preferencesPath2D))
                {
                    // The stream is closed at once so that the attribute check and XDocument.Save
                    // can open the same path; the XML is written by Save, not through this stream.
                    fs.Close();
                    // Writes only when the file is not marked read-only.
                    if ((System.IO.File.GetAttributes(preferencesPath2D) & System.IO.FileAttributes.ReadOnly) != System.IO.FileAttributes.ReadOnly)
                    {
                        XDocument xDoc = new XDocument();
                        XObjectElement xElm = new XObjectElement(headerString, null);

                        xElm.ObjectElements();

                        // ToList takes a snapshot of the pairs before iterating. Each value is
                        // stored through ToString, so a double 1.5 is written in its
                        // current-culture string form and comes back from the load method as a
                        // string; a null value throws here, which ends the save with the file left
                        // at zero length.
                        foreach (var pair in settings.ToList())
                        {
                            xElm.Item(pair.Key, pair.Value.ToString());
                        }
                        xDoc.Add(xElm);
                        xDoc.Save(preferencesPath2D);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Abstract base for all annotation display settings: it records the annotation type and routes
    /// default restoration through the virtual init that subclasses extend.
    /// </summary>
    public abstract class AnnotationDisplaySettings : EntityDisplaySettings
    {
        /// <summary>
        /// Shared default font for label text; the axes settings set their own font name instead.
        /// </summary>
        protected const string DEFAULT_FONT = "Arial";
        protected const double DEFAULT_FONT_SIZE = 12;

        /// <summary>
        /// Passed unchanged to the new instance by every Clone in this file, so a copy keeps the
        /// annotation type of its source.
        /// </summary>
        public eAnnotationType annotationType { get; set; }

        protected AnnotationDisplaySettings(eAnnotationType type)
            : base(null)
        {
            annotationType = type;
        }

        /// <summary>
        /// Runs the base reset first and init last, so the annotation values that init sets win
        /// over anything the base reset touched.
        /// </summary>
        public override void restore_defaults()
        {
            base.restore_defaults();
            init();
        }

        /// <summary>
        /// Hook for default values, empty at this level. Overrides call base.init first, so
        /// defaults are applied from the most general class to the most specific, and a subclass
        /// can replace a value its parent set, as the arrow flags show.
        /// </summary>
        protected virtual void init()
        {
        }

        /// <summary>
        /// Empty at this level; overrides call base first and then set their own colors for dark
        /// (true) or light (false) mode, so each level adds to the colors of the levels above it.
        /// </summary>
        public virtual void set_themed_colors(bool isDarkMode)
        {
        }
    }

    /// <summary>
    /// Simplest concrete settings, a line color and thickness; every other concrete settings class
    /// in this file derives from it.
    /// </summary>
    public class AnnotationPolylineDisplaySettings : AnnotationDisplaySettings
    {
        #region Protected Members

        /// <summary>
        /// Backing fields are protected, so a subclass writing them directly would bypass the
        /// change notification that the properties raise.
        /// </summary>
        protected Color _lineColor;
        protected double _lineThickness;

        #endregion

        #region Constructors

        /// <summary>
        /// Because init is virtual, this call already runs the most-derived override of the object
        /// under construction, before any subclass constructor body runs. Subclass constructors
        /// that call init again rerun the whole chain, so init must give the same result when
        /// repeated; building AnnotationDimLengthDisplaySettings, for example, runs the full chain
        /// three times, from this constructor, the arrow constructor and its own.
        /// </summary>
        public AnnotationPolylineDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        protected override void init()
        {
            // Thickness defaults to 1; restore_defaults returns to this value through init.
            lineThickness = 1;

            // Calls the virtual color method with false, so every level's light-mode colors are
            // applied, not only this class's line color; a reset therefore never keeps dark-mode
            // colors.
            set_themed_colors(false);
        }

        /// <summary>
        /// The new instance already holds init defaults from its constructor; copy_settings then
        /// overwrites them, so any value that no copy_settings level copies keeps its default.
        /// </summary>
        public override object Clone()
        {
            var res = new AnnotationPolylineDisplaySettings(annotationType);
            res.copy_settings(this);
            return res;
        }

        public override void set_themed_colors(bool isDarkMode)
        {
            // Lines are white in dark mode and black in light mode.
            lineColor = isDarkMode ? Colors.White : Colors.Black;
        }

        /// <summary>
        /// Copies base settings first; color and thickness are taken only when the source is this
        /// type or a subclass of it, otherwise they stay as they were.
        /// </summary>
        public override void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            base.copy_settings(other);

            var otherAnnotation = other as AnnotationPolylineDisplaySettings;
            if (otherAnnotation != null)
            {
                lineColor = otherAnnotation.lineColor;
                lineThickness = otherAnnotation.lineThickness;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The last attribute argument repeats the property name, matching the string given to
        /// RaisePropertyChanged, the XML key and the tree node; renaming the property means
        /// changing all of these strings together.
        /// </summary>
        [DisplayProperty("Colour", "lineColor")]
        public Color lineColor
        {
            get => _lineColor;
            set
            {
                // Color is a struct compared by value, so assigning an equal color raises no
                // notification.
                if (value != _lineColor)
                {
                    _lineColor = value;
                    RaisePropertyChanged("lineColor");
                }
            }
        }

        /// <summary>
        /// The "[0,inf)" range and LENGTH unit are attribute data; the setter itself stores
        /// whatever double it is given.
        /// </summary>
        [DisplayProperty("Thickness", "[0,inf)", Unit.UnitType.LENGTH, "lineThickness")]
        [SpinnerProperty]
        public double lineThickness
        {
            get => _lineThickness;
            set
            {
                // NaN never equals itself, so assigning NaN raises a notification every time, even
                // when NaN is already stored.
                if (_lineThickness != value)
                {
                    _lineThickness = value;
                    RaisePropertyChanged("lineThickness");
                }
            }
        }
        #endregion

        #region File IO
        /// <summary>
        /// Reads base values first, then this level's keys; each read passes the property's current
        /// value, the init default or an earlier value, as the second argument of Item.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xElement, xDoc);
            lineThickness = xElement.Item("lineThickness", lineThickness);
            lineColor = xElement.Item("lineColor", lineColor);
        }

        /// <summary>
        /// Keys here must match those read in fromXML exactly, or a saved value will not load back
        /// into its property.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            xElement.Item("lineThickness", lineThickness);
            xElement.Item("lineColor", lineColor);
            return xElement;
        }

        /// <summary>
        /// Extends the base tree with this level's nodes; the null-conditional calls skip the
        /// additions when the base returns null, and whatever tree there is gets returned.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = base.buildTree(proj);
            tree?.AddNodeToRoot("lineThickness");
            tree?.AddNodeToRoot("lineColor");

            return tree;
        }
        #endregion
    }

    /// <summary>
    /// Polyline settings plus an optional background fill with its own color.
    /// </summary>
    public class AnnotationFillablePolyDisplaySetttings : AnnotationPolylineDisplaySettings
    {
        private bool _FillBackground;
        private Color _FillColor;

        /// <summary>
        /// Runs init again after the base constructor has already run it, following the repeat
        /// pattern described at the polyline constructor.
        /// </summary>
        public AnnotationFillablePolyDisplaySetttings(eAnnotationType type) : base(type)
        {
            init();
        }

        protected override void init()
        {
            base.init();
            // Fill is off by default; FillColor is not set here but by set_themed_colors, which
            // the polyline init calls.
            FillBackground = false;
        }

        public override object Clone()
        {
            var res = new AnnotationFillablePolyDisplaySetttings(annotationType);
            res.copy_settings(this);
            return res;
        }

        public override void set_themed_colors(bool isDarkMode)
        {
            base.set_themed_colors(isDarkMode);
            // The fill takes the opposite of the line color: white lines over a black fill in dark
            // mode, black lines over white in light mode.
            FillColor = isDarkMode ? Colors.Black : Colors.White;
        }

        /// <summary>
        /// Fill values are copied only from another fillable instance; from a plain polyline only
        /// the line values come across.
        /// </summary>
        public override void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            base.copy_settings(other);

            var otherAnnotation = other as AnnotationFillablePolyDisplaySetttings;
            if (otherAnnotation != null)
            {
                FillBackground = otherAnnotation.FillBackground;
                FillColor = otherAnnotation.FillColor;
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xElement, xDoc);
            FillBackground = xElement.Item("FillBackground", FillBackground);
            FillColor = xElement.Item("FillColor", FillColor);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            xElement.Item("FillBackground", FillBackground);
            xElement.Item("FillColor", FillColor);
            return xElement;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = base.buildTree(proj);
            tree?.AddNodeToRoot("FillBackground");
            tree?.AddNodeToRoot("FillColor");

            return tree;
        }

        /// <summary>
        /// Like every property here, the event fires only on a real change, so repeated assignments
        /// from init or copy_settings stay silent when the value already matches.
        /// </summary>
        [DisplayProperty("Fill", "FillBackground")]
        public bool FillBackground
        {
            get => _FillBackground;
            set
            {
                if (_FillBackground != value)
                {
                    _FillBackground = value;
                    RaisePropertyChanged("FillBackground");
                }
            }
        }

        [DisplayProperty("Fill Color", "FillColor")]
        public Color FillColor
        {
            get => _FillColor;
            set
            {
                if (_FillColor != value)
                {
                    _FillColor = value;
                    RaisePropertyChanged("FillColor");
                }
            }
        }
    }

    /// <summary>
    /// Adds nothing to the polyline settings; as its own type, it makes Clone return this type
    /// rather than the base type.
    /// </summary>
    public class AnnotationLineDisplaySettings : AnnotationPolylineDisplaySettings
    {
        public AnnotationLineDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        public override object Clone()
        {
            var res = new AnnotationLineDisplaySettings(annotationType);
            res.copy_settings(this);
            return res;
        }
    }

    /// <summary>
    /// Polyline settings plus flags for an arrowhead at either end of the line.
    /// </summary>
    public class AnnotationArrowDisplaySettings : AnnotationPolylineDisplaySettings
    {
        private bool _ArrowAtHead;
        private bool _ArrowAtTail;
        public AnnotationArrowDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        protected override void init()
        {
            base.init();
            // Defaults to a single arrow at the head; several subclasses overwrite both flags
            // after base.init.
            ArrowAtHead = true;
            ArrowAtTail = false;
        }

        public override object Clone()
        {
            var res = new AnnotationArrowDisplaySettings(annotationType);
            res.copy_settings(this);
            return res;
        }

        /// <summary>
        /// Arrow flags are copied only when the source is an arrow settings object or a subclass of
        /// it.
        /// </summary>
        public override void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            base.copy_settings(other);

            var otherAnnotation = other as AnnotationArrowDisplaySettings;
            if (otherAnnotation != null)
            {
                ArrowAtHead = otherAnnotation.ArrowAtHead;
                ArrowAtTail = otherAnnotation.ArrowAtTail;
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xElement, xDoc);
            ArrowAtHead = xElement.Item("ArrowAtHead", ArrowAtHead);
            ArrowAtTail = xElement.Item("ArrowAtTail", ArrowAtTail);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            xElement.Item("ArrowAtHead", ArrowAtHead);
            xElement.Item("ArrowAtTail", ArrowAtTail);
            return xElement;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = base.buildTree(proj);
            tree?.AddNodeToRoot("ArrowAtHead");
            tree?.AddNodeToRoot("ArrowAtTail");

            return tree;
        }

        [DisplayProperty("Arrow at Head", "ArrowAtHead")]
        public bool ArrowAtHead
        {
            get => _ArrowAtHead;
            set
            {
                if (_ArrowAtHead != value)
                {
                    _ArrowAtHead = value;
                    RaisePropertyChanged("ArrowAtHead");
                }
            }
        }

        [DisplayProperty("Arrow at Tail", "ArrowAtTail")]
        public bool ArrowAtTail
        {
            get => _ArrowAtTail;
            set
            {
                if (_ArrowAtTail != value)
                {
                    _ArrowAtTail = value;
                    RaisePropertyChanged("ArrowAtTail");
                }
            }
        }
    }

    /// <summary>
    /// Abstract base for annotations that carry a text label: font, colors, border, units and
    /// decimal places, with the font name also exposed through IFontProperty.
    /// </summary>
    public abstract class AnnotationLabeledDisplaySettings : AnnotationArrowDisplaySettings, IFontProperty
    {
        private bool _ShowUnits;
        private double _LabelFontSize;
        private int _LabelDecimalPlaces;
        private string _LabelFont;
        private Color _LabelFontColor;
        private Color _LabelBackgroundColor;
        private Color _LabelBorder;
        private double _LabelBorderThickness;

        /// <summary>
        /// No init call here; the polyline and arrow constructors have already run the full chain,
        /// and concrete subclasses run it again.
        /// </summary>
        protected AnnotationLabeledDisplaySettings(eAnnotationType type) : base(type)
        {
        }

        protected override void init()
        {
            base.init();
            // Label defaults are units hidden, border thickness 1, the shared default font at size
            // 12 and three decimal places; the label colors come from set_themed_colors.
            ShowUnits = false;
            LabelBorderThickness = 1;
            LabelFont = DEFAULT_FONT;
            LabelFontSize = DEFAULT_FONT_SIZE;
            LabelDecimalPlaces = 3;
        }

        public override void set_themed_colors(bool isDarkMode)
        {
            base.set_themed_colors(isDarkMode);
            // Text and border follow the line color while the background takes the opposite, so a
            // dark-mode label has white text and a white border on black.
            LabelFontColor = isDarkMode ? Colors.White : Colors.Black;
            LabelBackgroundColor = isDarkMode ? Colors.Black : Colors.White;
            LabelBorder = isDarkMode ? Colors.White : Colors.Black;
        }

        public override void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            base.copy_settings(other);

            // The label values are copied only from another labeled instance; otherwise only the
            // arrow and line values change.
            var otherAnnotation = other as AnnotationLabeledDisplaySettings;
            if (otherAnnotation != null)
            {
                ShowUnits = otherAnnotation.ShowUnits;

                LabelFontColor = otherAnnotation.LabelFontColor;
                LabelBackgroundColor = otherAnnotation.LabelBackgroundColor;
                LabelBorder = otherAnnotation.LabelBorder;
                LabelBorderThickness = otherAnnotation.LabelBorderThickness;
                LabelFont = otherAnnotation.LabelFont;
                LabelFontSize = otherAnnotation.LabelFontSize;

                LabelDecimalPlaces = otherAnnotation.LabelDecimalPlaces;
            }
        }

        /// <summary>
        /// Each key read here must stay paired with the identical key written in toXML.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xElement, xDoc);
            ShowUnits = xElement.Item("ShowUnits", ShowUnits);
            LabelBackgroundColor = xElement.Item("LabelBackgroundColor", LabelBackgroundColor);
            LabelFontColor = xElement.Item("LabelFontColor", LabelFontColor);
            LabelFont = xElement.Item("LabelFont", LabelFont);
            LabelFontSize = xElement.Item("LabelFontSize", LabelFontSize);
            LabelDecimalPlaces = xElement.Item("LabelDecimalPlaces", LabelDecimalPlaces);
            LabelBorder = xElement.Item("LabelBorder", LabelBorder);
            LabelBorderThickness = xElement.Item("LabelBorderThickness", LabelBorderThickness);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            xElement.Item("ShowUnits", ShowUnits);
            xElement.Item("LabelBackgroundColor", LabelBackgroundColor);
            xElement.Item("LabelFontColor", LabelFontColor);
            xElement.Item("LabelFont", LabelFont);
            xElement.Item("LabelFontSize", LabelFontSize);
            xElement.Item("LabelDecimalPlaces", LabelDecimalPlaces);
            xElement.Item("LabelBorder", LabelBorder);
            xElement.Item("LabelBorderThickness", LabelBorderThickness);
            return xElement;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = base.buildTree(proj);
            tree?.AddNodeToRoot("ShowUnits");
            tree?.AddNodeToRoot("LabelBackgroundColor");
            tree?.AddNodeToRoot("LabelFontColor");
            tree?.AddNodeToRoot("LabelFont");
            tree?.AddNodeToRoot("LabelFontSize");
            tree?.AddNodeToRoot("LabelDecimalPlaces");
            tree?.AddNodeToRoot("LabelBorder");
            tree?.AddNodeToRoot("LabelBorderThickness");

            return tree;
        }

        /// <summary>
        /// The IFontProperty methods map to LabelFont, so set_font_name goes through the setter and
        /// raises the LabelFont notification.
        /// </summary>
        public string get_font_name()
        {
            return LabelFont;
        }

        public void set_font_name(string fontName)
        {
            LabelFont = fontName;
        }

        [DisplayProperty("Show Units", "ShowUnits")]
        public bool ShowUnits
        {
            get => _ShowUnits;
            set
            {
                if (_ShowUnits != value)
                {
                    _ShowUnits = value;
                    RaisePropertyChanged("ShowUnits");
                }
            }
        }

        [DisplayProperty("Label Font Size", "LabelFontSize")]
        [SpinnerProperty]
        public double LabelFontSize
        {
            get => _LabelFontSize;
            set
            {
                if (_LabelFontSize != value)
                {
                    _LabelFontSize = value;
                    RaisePropertyChanged("LabelFontSize");
                }
            }
        }

        /// <summary>
        /// The setter stores any int; init sets 3.
        /// </summary>
        [DisplayProperty("Decimal Places", "LabelDecimalPlaces")]
        public int LabelDecimalPlaces
        {
            get => _LabelDecimalPlaces;
            set
            {
                if (_LabelDecimalPlaces != value)
                {
                    _LabelDecimalPlaces = value;
                    RaisePropertyChanged("LabelDecimalPlaces");
                }
            }
        }

        /// <summary>
        /// Compared with string !=, which is ordinal and case-sensitive, so "arial" and "Arial"
        /// count as different values and notify.
        /// </summary>
        [DisplayProperty("Label Font", "LabelFont")]
        [FontProperty]
        public string LabelFont
        {
            get => _LabelFont;
            set
            {
                if (_LabelFont != value)
                {
                    _LabelFont = value;
                    RaisePropertyChanged("LabelFont");
                }
            }
        }

        [DisplayProperty("Label Font Colour", "LabelFontColor")]
        public Color LabelFontColor
        {
            get => _LabelFontColor;
            set
            {
                if (_LabelFontColor != value)
                {
                    _LabelFontColor = value;
                    RaisePropertyChanged("LabelFontColor");
                }
            }
        }

        [DisplayProperty("Label Background Colour", "LabelBackgroundColor")]
        public Color LabelBackgroundColor
        {
            get => _LabelBackgroundColor;
            set
            {
                if (_LabelBackgroundColor != value)
                {
                    _LabelBackgroundColor = value;
                    RaisePropertyChanged("LabelBackgroundColor");
                }
            }
        }

        [DisplayProperty("Label Border Colour", "LabelBorder")]
        public Color LabelBorder
        {
            get => _LabelBorder;
            set
            {
                if (_LabelBorder != value)
                {
                    _LabelBorder = value;
                    RaisePropertyChanged("LabelBorder");
                }
            }
        }

        [DisplayProperty("Label Border Thickness", "[0,inf)", Unit.UnitType.LENGTH, "LabelBorderThickness")]
        [SpinnerProperty]
        public double LabelBorderThickness
        {
            get => _LabelBorderThickness;
            set
            {
                if (_LabelBorderThickness != value)
                {
                    _LabelBorderThickness = value;
                    RaisePropertyChanged("LabelBorderThickness");
                }
            }
        }
    }

    /// <summary>
    /// Abstract base for dimension annotations, adding object-line and dimension-line toggles that
    /// init turns on.
    /// </summary>
    public abstract class AnnotationDimensionDisplaySettings : AnnotationLabeledDisplaySettings
    {
        private bool _ObjectLines;
        private bool _DimensionLines;

        protected AnnotationDimensionDisplaySettings(eAnnotationType type) : base(type)
        {
        }

        protected override void init()
        {
            base.init();
            ObjectLines = true;
            DimensionLines = true;
        }

        public override void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            base.copy_settings(other);

            // Both toggles are copied only from another dimension settings object.
            var otherAnnotation = other as AnnotationDimensionDisplaySettings;
            if (otherAnnotation != null)
            {
                ObjectLines = otherAnnotation.ObjectLines;
                DimensionLines = otherAnnotation.DimensionLines;
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xElement, xDoc);
            ObjectLines = xElement.Item("ObjectLines", ObjectLines);
            DimensionLines = xElement.Item("DimensionLines", DimensionLines);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            xElement.Item("ObjectLines", ObjectLines);
            xElement.Item("DimensionLines", DimensionLines);
            return xElement;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = base.buildTree(proj);
            tree?.AddNodeToRoot("ObjectLines");
            tree?.AddNodeToRoot("DimensionLines");

            return tree;
        }

        [DisplayProperty("Object Lines", "ObjectLines")]
        public bool ObjectLines
        {
            get => _ObjectLines;
            set
            {
                if (_ObjectLines != value)
                {
                    _ObjectLines = value;
                    RaisePropertyChanged("ObjectLines");
                }
            }
        }

        [DisplayProperty("Dimension Lines", "DimensionLines")]
        public bool DimensionLines
        {
            get => _DimensionLines;
            set
            {
                if (_DimensionLines != value)
                {
                    _DimensionLines = value;
                    RaisePropertyChanged("DimensionLines");
                }
            }
        }
    }

    /// <summary>
    /// Labeled annotation that starts with both arrows off.
    /// </summary>
    public class AnnotationMeasureDisplaySettings : AnnotationLabeledDisplaySettings
    {
        public AnnotationMeasureDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        public override object Clone()
        {
            var res = new AnnotationMeasureDisplaySettings(annotationType);
            res.copy_settings(this);
            return res;
        }

        protected override void init()
        {
            base.init();
            // Runs after base.init has put an arrow at the head, so this replaces that default
            // with no arrows; the chained assignment sets ArrowAtTail first, then ArrowAtHead.
            ArrowAtHead = ArrowAtTail = false;
        }
    }

    /// <summary>
    /// Dimension annotation for angles, also starting with no arrows.
    /// </summary>
    public class AnnotationDimAngleDisplaySettings : AnnotationDimensionDisplaySettings
    {
        public AnnotationDimAngleDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        public override object Clone()
        {
            var res = new AnnotationDimAngleDisplaySettings(annotationType);
            res.copy_settings(this);
            return res;
        }

        protected override void init()
        {
            base.init();
            // Clears both arrows set by the arrow class default, after the dimension lines have
            // been turned on by base.init.
            ArrowAtHead = ArrowAtTail = false;
        }
    }

    /// <summary>
    /// Dimension annotation for lengths, adding extension lines and putting arrows at both ends by
    /// default.
    /// </summary>
    public class AnnotationDimLengthDisplaySettings : AnnotationDimensionDisplaySettings
    {
        private bool _ExtensionLines;

        public AnnotationDimLengthDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        public override object Clone()
        {
            var res = new AnnotationDimLengthDisplaySettings(annotationType);
            res.copy_settings(this);
            return res;
        }

        protected override void init()
        {
            base.init();
            ExtensionLines = true;
            // Replaces the arrow class default of head only, so both ends carry arrows.
            ArrowAtHead = ArrowAtTail = true;
        }

        public override void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            base.copy_settings(other);

            // ExtensionLines is copied only from another length dimension; all inherited values
            // were handled by base.copy_settings.
            var otherAnnotation = other as AnnotationDimLengthDisplaySettings;
            if (otherAnnotation != null)
            {
                ExtensionLines = otherAnnotation.ExtensionLines;
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xElement, xDoc);
            ExtensionLines = xElement.Item("ExtensionLines", ExtensionLines);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            xElement.Item("ExtensionLines", ExtensionLines);
            return xElement;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = base.buildTree(proj);
            tree?.AddNodeToRoot("ExtensionLines");

            return tree;
        }

        [DisplayProperty("Extension Lines", "ExtensionLines")]
        public bool ExtensionLines
        {
            get => _ExtensionLines;
            set
            {
                if (_ExtensionLines != value)
                {
                    _ExtensionLines = value;
                    RaisePropertyChanged("ExtensionLines");
                }
            }
        }
    }

    /// <summary>
    /// Dimension annotation for ratios, whose property tree is listed by hand instead of built up
    /// through the base classes.
    /// </summary>
    public class AnnotationDimRatioDisplaySettings : AnnotationDimensionDisplaySettings
    {
        public AnnotationDimRatioDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        public override object Clone()
        {
            var res = new AnnotationDimRatioDisplaySettings(annotationType);
            res.copy_settings(this);
            return res;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // Starts from a new tree for this object instead of base.buildTree, so the list below
            // is the whole set shown. It leaves out ArrowAtHead, ArrowAtTail and any node
            // EntityDisplaySettings would add, while those values are still copied, saved and
            // loaded by the inherited methods; a property added to a parent class appears here
            // only if it is added to this list.
            var tree = new RFCPropertyTree(this);

            tree?.AddNodeToRoot("lineThickness");
            tree?.AddNodeToRoot("lineColor");
            tree?.AddNodeToRoot("ShowUnits");
            tree?.AddNodeToRoot("LabelBackgroundColor");
            tree?.AddNodeToRoot("LabelFontColor");
            tree?.AddNodeToRoot("LabelFont");
            tree?.AddNodeToRoot("LabelFontSize");
            tree?.AddNodeToRoot("LabelDecimalPlaces");
            tree?.AddNodeToRoot("LabelBorder");
            tree?.AddNodeToRoot("LabelBorderThickness");
            tree?.AddNodeToRoot("ObjectLines");
            tree?.AddNodeToRoot("DimensionLines");

            return tree;
        }
    }

    /// <summary>
    /// Polyline settings plus a font, its color and four flags for which sides show an axis; the
    /// font name is exposed through IFontProperty.
    /// </summary>
    public class AnnotationAxesDisplaySettings : AnnotationPolylineDisplaySettings, IFontProperty
    {
        private string _AxesFont;
        private Color _AxesFontColor;
        private bool _AxesLeft;
        private bool _AxesRight;
        private bool _AxesTop;
        private bool _AxesBottom;

        public AnnotationAxesDisplaySettings(eAnnotationType type) : base(type)
        {
            init();
        }

        public override object Clone()
        {
            var res = new AnnotationAxesDisplaySettings(annotationType);
            res.copy_settings(this);
            return res;
        }

        protected override void init()
        {
            base.init();
            // Sets "Verdana" directly rather than DEFAULT_FONT; only the left and bottom axes are
            // shown by default.
            AxesFont = "Verdana";
            AxesLeft = true;
            AxesRight = false;
            AxesTop = false;
            AxesBottom = true;
        }

        public override void set_themed_colors(bool isDarkMode)
        {
            base.set_themed_colors(isDarkMode);
            // Axis text follows the line color, white in dark mode and black in light mode.
            AxesFontColor = isDarkMode ? Colors.White : Colors.Black;
        }

        public override void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            base.copy_settings(other);

            // The axis values are copied only from another axes settings object.
            var otherAnnotation = other as AnnotationAxesDisplaySettings;
            if (otherAnnotation != null)
            {
                AxesFont = otherAnnotation.AxesFont;
                AxesFontColor = otherAnnotation.AxesFontColor;
                AxesLeft = otherAnnotation.AxesLeft;
                AxesRight = otherAnnotation.AxesRight;
                AxesTop = otherAnnotation.AxesTop;
                AxesBottom = otherAnnotation.AxesBottom;
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xElement, xDoc);
            AxesFont = xElement.Item("AxesFont", AxesFont);
            AxesFontColor = xElement.Item("AxesFontColor", AxesFontColor);
            AxesLeft = xElement.Item("AxesLeft", AxesLeft);
            AxesRight = xElement.Item("AxesRight", AxesRight);
            AxesTop = xElement.Item("AxesTop", AxesTop);
            AxesBottom = xElement.Item("AxesBottom", AxesBottom);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            xElement.Item("AxesFont", AxesFont);
            xElement.Item("AxesFontColor", AxesFontColor);
            xElement.Item("AxesLeft", AxesLeft);
            xElement.Item("AxesRight", AxesRight);
            xElement.Item("AxesTop", AxesTop);
            xElement.Item("AxesBottom", AxesBottom);
            return xElement;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = base.buildTree(proj);
            tree?.AddNodeToRoot("AxesFont");
            tree?.AddNodeToRoot("AxesFontColor");
            tree?.AddNodeToRoot("AxesLeft");
            tree?.AddNodeToRoot("AxesRight");
            tree?.AddNodeToRoot("AxesTop");
            tree?.AddNodeToRoot("AxesBottom");

            return tree;
        }

        /// <summary>
        /// The IFontProperty methods map to AxesFont, so setting the font name here raises the
        /// AxesFont notification.
        /// </summary>
        public string get_font_name()
        {
            return AxesFont;
        }

        public void set_font_name(string fontName)
        {
            AxesFont = fontName;
        }

        [DisplayProperty("Font", "AxesFont")]
        [FontProperty]
        public string AxesFont
        {
            get => _AxesFont;
            set
            {
                if (_AxesFont != value)
                {
                    _AxesFont = value;
                    RaisePropertyChanged("AxesFont");
                }
            }
        }

        [DisplayProperty("Font Colour", "AxesFontColor")]
        public Color AxesFontColor
        {
            get => _AxesFontColor;
            set
            {
                if (_AxesFontColor != value)
                {
                    _AxesFontColor = value;
                    RaisePropertyChanged("AxesFontColor");
                }
            }
        }

        /// <summary>
        /// The four side flags are independent of each other; any combination, including all off,
        /// is stored as given.
        /// </summary>
        [DisplayProperty("Left Axis", "AxesLeft")]
        public bool AxesLeft
        {
            get => _AxesLeft;
            set
            {
                if (_AxesLeft != value)
                {
                    _AxesLeft = value;
                    RaisePropertyChanged("AxesLeft");
                }
            }
        }

        [DisplayProperty("Right Axis", "AxesRight")]
        public bool AxesRight
        {
            get => _AxesRight;
            set
            {
                if (_AxesRight != value)
                {
                    _AxesRight = value;
                    RaisePropertyChanged("AxesRight");
                }
            }
        }

        [DisplayProperty("Top Axis", "AxesTop")]
        public bool AxesTop
        {
            get => _AxesTop;
            set
            {
                if (_AxesTop != value)
                {
                    _AxesTop = value;
                    RaisePropertyChanged("AxesTop");
                }
            }
        }

        [DisplayProperty("Bottom Axis", "AxesBottom")]
        public bool AxesBottom
        {
            get => _AxesBottom;
            set
            {
                if (_AxesBottom != value)
                {
                    _AxesBottom = value;
                    RaisePropertyChanged("AxesBottom");
                }
            }
        }
    }
}
