using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Class CAD2DDisplaySettings.
    /// Implements the <see cref="LORRAVIA.LORRAVIADisplaySettings" />
    /// </summary>
    /// <seealso cref="LORRAVIA.LORRAVIADisplaySettings" />
    public abstract class CAD2DDisplaySettings : LORRAVIADisplaySettings, IHasDefaultsIO, IRFCPropertyTypeBuilder
    {
        /// <summary>
        /// Enum gridStyle
        /// </summary>
        public enum gridStyle
        {
            /// <summary>
            /// The DOTS
            /// </summary>
            [DescriptionWithFileLabel("Dots", "Dots")]
            DOTS = 0,
            /// <summary>
            /// The l ines
            /// </summary>
            [DescriptionWithFileLabel("Lines", "Lines")]
            LINES = 1,
        }
        /// <summary>
        /// Enum gridType
        /// </summary>
        public enum gridType
        {
            /// <summary>
            /// The AUTO
            /// </summary>
            [DescriptionWithFileLabel("Auto", "Auto")]
            AUTO = 0,
            /// <summary>
            /// The user define d
            /// </summary>
            [DescriptionWithFileLabel("User-Defined", "UserDefined")]
            USER_DEFINED = 1,
        }
        /// <summary>
        /// Enum cadDashStyle
        /// </summary>
        public enum cadDashStyle
        {
            /// <summary>
            /// The solid
            /// </summary>
            [DescriptionWithFileLabel("Solid", "Solid")]
            Solid,
            /// <summary>
            /// The dash
            /// </summary>
            [DescriptionWithFileLabel("Dash", "Dash")]
            Dash,
            /// <summary>
            /// The dash dot
            /// </summary>
            [DescriptionWithFileLabel("Dash Dot", "DashDot")]
            DashDot,
            /// <summary>
            /// The dash dot dot
            /// </summary>
            [DescriptionWithFileLabel("Dash Dot Dot", "DashDotDot")]
            DashDotDot,
            /// <summary>
            /// The dot
            /// </summary>
            [DescriptionWithFileLabel("Dot", "Dot")]
            Dot
        }
        /// <summary>
        /// Dashes the style from cad dash style.
        /// </summary>
        /// <param name="cadStyle">The cad style.</param>
        /// <returns>System.Windows.Media.DashStyle.</returns>
        public DashStyle DashStyleFromCADDashStyle(cadDashStyle cadStyle)
        {
            // Any enum value outside the five named ones, for example one cast from an int, is
            // drawn as Solid.
            switch (cadStyle)
            {
                case cadDashStyle.Solid: return DashStyles.Solid;
                case cadDashStyle.Dash: return DashStyles.Dash;
                case cadDashStyle.DashDot: return DashStyles.DashDot;
                case cadDashStyle.DashDotDot: return DashStyles.DashDotDot;
                case cadDashStyle.Dot: return DashStyles.Dot;
                default: return DashStyles.Solid;
            }
        }
        /// <summary>
        /// Cads the dash style from dash style.
        /// </summary>
        /// <param name="dashStyle">The dash style.</param>
        /// <returns>cadDashStyle.</returns>
        public static cadDashStyle CADDashStyleFromDashStyle(DashStyle dashStyle)
        {
            // The == comparison is by reference, so only the exact static DashStyles objects
            // match. Any other instance, or null, falls through to Solid at the end.
            if (dashStyle == DashStyles.Solid)
                return cadDashStyle.Solid;
            if (dashStyle == DashStyles.Dash)
                return cadDashStyle.Dash;
            if (dashStyle == DashStyles.DashDot)
                return cadDashStyle.DashDot;
            if (dashStyle == DashStyles.DashDotDot)
                return cadDashStyle.DashDotDot;
            if (dashStyle == DashStyles.Dot)
                return cadDashStyle.Dot;
            return cadDashStyle.Solid;
        }

        /// <summary>
        /// Struct LineEntityDrawParams
        /// </summary>
        public struct LineEntityDrawParams
        {
            /// <summary>
            /// draw parameters
            /// </summary>
            /// <param name="lineColor_">The line color.</param>
            /// <param name="lineThickness_">The line thickness.</param>
            /// <param name="dashStyle_">The dash style.</param>
            public LineEntityDrawParams(Color lineColor_, double lineThickness_, DashStyle dashStyle_)
            {
                lineColor = lineColor_;
                lineThickness = lineThickness_;
                dashStyle = dashStyle_;
            }
            /// <summary>
            /// Gets or sets the color of the line.
            /// </summary>
            /// <value>The color of the line.</value>
            public Color lineColor { get; set; }
            /// <summary>
            /// Gets or sets the thickness of the line.
            /// </summary>
            /// <value>The thickness of the line.</value>
            public double lineThickness { get; set; }
            /// <summary>
            /// Gets or sets the dash style.
            /// </summary>
            /// <value>The dash style.</value>
            public DashStyle dashStyle { get; set; }
        }
        /// <summary>
        /// Gets the default line thickness.
        /// </summary>
        /// <value>The default line thickness.</value>
        public static double defaultLineThickness => 1.0;
        /// <summary>
        /// The grid size
        /// </summary>
        private double _GridSize;
        /// <summary>
        /// The grid style
        /// </summary>
        private gridStyle _GridStyle;
        /// <summary>
        /// The grid type
        /// </summary>
        private gridType _GridType;
        /// <summary>
        /// The grid spacing x
        /// </summary>
        private double _GridSpacing_X;
        /// <summary>
        /// The grid spacing y
        /// </summary>
        private double _GridSpacing_Y;
        /// <summary>
        /// The visualize by groups
        /// </summary>
        private bool _VisualizeByGroups;
        /// <summary>
        /// The draw ruler
        /// </summary>
        private bool _DrawRuler;
        /// <summary>
        /// The draw bounds rect
        /// </summary>
        private bool _DrawBoundsRect;
        /// <summary>
        /// The show length for constructing polyline
        /// </summary>
        private bool _ShowLengthForConstructingPolyline;
        /// <summary>
        /// The show angle for constructing polyline
        /// </summary>
        private bool _ShowAngleForConstructingPolyline;
        /// <summary>
        /// The show last vertex coordinates
        /// </summary>
        private bool _ShowLastVertexCoordinates;
        /// <summary>
        /// The command prompt dock
        /// </summary>
        private viewContentAlignment _CommandPromptDock;

        /// <summary>
        /// The line entity pens
        /// </summary>
        protected Dictionary<Type, Pen> lineEntityPens = new Dictionary<Type, Pen>();
        /// <summary>
        /// The line entity to parameters lookup
        /// </summary>
        protected Dictionary<Type, LineEntityDrawParams> lineEntityToParamsLookup = new Dictionary<Type, LineEntityDrawParams>();
        /// <summary>
        /// The display parameters per type
        /// </summary>
        protected static readonly Dictionary<Type, List<string>> displayParamsPerType = new Dictionary<Type, List<string>>();
        /// <summary>
        /// The annotation ds lookup
        /// </summary>
        protected readonly Dictionary<eAnnotationType, AnnotationDisplaySettings> annotationDSLookup = new Dictionary<eAnnotationType, AnnotationDisplaySettings>();
        /// <summary>
        /// Initializes a new instance of the <see cref="CAD2DDisplaySettings"/> class.
        /// </summary>
        protected CAD2DDisplaySettings()
        {
            // Fills the annotation lookup with a fresh default object for each of the sixteen
            // annotation types. No settings object is passed, so no defaults are copied in. The
            // typed annotation getters index this dictionary directly and would throw for any type
            // left out here.
            eAnnotationType type = eAnnotationType.ANNOTATION_TEXT_BOX;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_IMAGE;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_AXES;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_ARROW;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_POLYGON;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_POLYLINE;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_LINE;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_CIRCLE;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_RECTANGLE;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_MEASURE;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_DIM_LENGTH;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_DIM_X;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_DIM_Y;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_DIM_RATIO;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_DIM_ANGLE;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));

            type = eAnnotationType.ANNOTATION_PROPERTYTABLE;
            setAnnotationDS(type, getAnnotationDisplaySettings(type));
        }
        /// <summary>
        /// Sets the annotation ds.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="ds">The ds.</param>
        protected void setAnnotationDS(eAnnotationType type, AnnotationDisplaySettings ds)
        {
            // The indexer adds the entry or replaces it, so setting the same type twice keeps only
            // the last object.
            annotationDSLookup[type] = ds;
        }
        
        /// <summary>
        /// Gets the annotation display settings.
        /// </summary>
        /// <param name="annotationType">Type of the annotation.</param>
        /// <param name="cadDisplaySettings">The cad display settings.</param>
        /// <returns>AnnotationDisplaySettings.</returns>
        public static AnnotationDisplaySettings getAnnotationDisplaySettings(eAnnotationType annotationType, CAD2DDisplaySettings cadDisplaySettings = null)
        {
            AnnotationDisplaySettings ads = null;
            // POLYGON, RECT and CIRCLE share one settings class, as do DIMLENGTH, DIMX and DIMY;
            // each instance still records its own annotationType. A type not listed in the switch
            // gives null.
            switch (annotationType)
            {
                case eAnnotationType.ANNOTATION_ARROW:
                    ads = new AnnotationArrowDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_TEXT_BOX:
                    ads = new AnnotationTextBoxDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_AXES:
                    ads = new AnnotationAxesDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_IMAGE:
                    ads = new AnnotationImageDisplaySettings(annotationType); ;
                    break;
                case eAnnotationType.ANNOTATION_POLYLINE:
                    ads = new AnnotationPolylineDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_POLYGON:
                    ads = new AnnotationFillablePolyDisplaySetttings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_DIM_LENGTH:
                    ads = new AnnotationDimLengthDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_DIM_X:
                    ads = new AnnotationDimLengthDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_DIM_Y:
                    ads = new AnnotationDimLengthDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_DIM_ANGLE:
                    ads = new AnnotationDimAngleDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_DIM_RATIO:
                    ads = new AnnotationDimRatioDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_LINE:
                    ads = new AnnotationLineDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_MEASURE:
                    ads = new AnnotationMeasureDisplaySettings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_RECTANGLE:
                    ads = new AnnotationFillablePolyDisplaySetttings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_CIRCLE:
                    ads = new AnnotationFillablePolyDisplaySetttings(annotationType);
                    break;
                case eAnnotationType.ANNOTATION_PROPERTYTABLE:
                    ads = new AnnotationPropertyTableDisplaySettings(annotationType);
                    break;
            }

            // When a settings object is given, the new instance copies that object's stored
            // defaults for the same type. If the lookup has no entry for the type, the copy gets
            // null, and its behaviour then depends on copy_settings.
            if (cadDisplaySettings != null && ads != null)
                ads.copy_settings(cadDisplaySettings.GetAnnotationDefaultSettings(annotationType));
            return ads;
        }
        /// <summary>
        /// Restores the default themed colors.
        /// </summary>
        protected override void restore_default_themed_colors()
        {
            foreach (KeyValuePair<eAnnotationType, AnnotationDisplaySettings> kvp in this.annotationDSLookup)
            {
                // Every stored annotation is switched to dark-mode colours or light-mode colours
                // to match the current theme.
                kvp.Value.set_themed_colors(ThemeControl.IsDarkMode());
            }
        }

        /// <summary>
        /// Restores the defaults.
        /// </summary>
        public override void restore_defaults()
        {
            // The base defaults are applied first; the settings of this class follow after them.
            base.restore_defaults();

            this.CommandPromptDock = viewContentAlignment.BottomLeft;

            this.GridStyle = gridStyle.DOTS;
            this.GridType = gridType.AUTO;
            this.GridSpacing_X = 5.0;
            this.GridSpacing_Y = 5.0;
            this.GridSize = 1.0;

            this.DrawingPerformance = true;
            
            MaterialsMeshEdgeColor = Colors.LightGray;
            MaterialsMeshElements = false;

            this.DrawBoundsRect = false;
            this.DrawRuler = true;

            this.VisualizeByGroups = false;

            this.ShowLengthForConstructingPolyline = false;
            this.ShowAngleForConstructingPolyline = false;
            this.ShowLastVertexCoordinates = false;

            // Clearing both lookups drops every per-type colour, thickness and dash override.
            // Later reads fall back to the theme pens until a setter stores a pen again.
            this.lineEntityToParamsLookup.Clear();
            this.lineEntityPens.Clear();

            // Each annotation resets its own values first. The themed-colour flag is then
            // reapplied, so the current theme wins over whatever restore_defaults left.
            foreach (KeyValuePair<eAnnotationType, AnnotationDisplaySettings> kvp in this.annotationDSLookup)
                kvp.Value.restore_defaults();
            restore_default_themed_colors();
            // These three properties read their values from the pen lookups that were just
            // cleared, and no setter ran for them. They are raised here by hand so that bound
            // views refresh.
            RaisePropertyChanged("PolylineLineColor");
            RaisePropertyChanged("PolylineThickness");
            RaisePropertyChanged("GridColor");
        }

        /// <summary>
        /// Sets the themed colors.
        /// </summary>
        /// <param name="ds">The ds.</param>
        public virtual void set_themed_colors(EntityDisplaySettings ds)
        {
            // A PolyDisplaySettings that still uses default colours takes the colour and thickness
            // of its node type's current pen, and the method returns at that point. Settings with
            // custom colours are left unchanged.
            if (ds.isDefaultColors)
            {
                if (ds is PolyDisplaySettings pds)
                {
                    pds.lineColor = (GetNodeTypeDrawingPen(pds.nodeType).Brush as SolidColorBrush).Color;
                    pds.lineThickness = GetNodeTypeDrawingPen(pds.nodeType).Thickness;
                    return;
                }
            }

            // Reached only if the poly branch did not return. Annotation settings that still use
            // default colours follow the current dark or light theme.
            if (ds.isDefaultColors)
            {
                if (ds is AnnotationDisplaySettings ads)
                {
                    ads.set_themed_colors(ThemeControl.IsDarkMode());
                }
            }
        }
        /// <summary>
        /// Gets the default filename for these settings.
        /// </summary>
        /// <value>The defaults filename.</value>
        public virtual string DEFAULTS_FILENAME { get { return "DisplaySetttingsDefaults.txt"; } }
        /// <summary>
        /// Reads/writes the defaults to/from disk.
        /// </summary>
        /// <param name="read">if set to <c>true</c> [read].</param>
        /// <param name="proj">The proj.</param>
        public virtual void io_defaults(bool read, IStagedProject proj)
        {
            // Without a running RFCApp there is no directory name to use, so the defaults are
            // neither read nor written.
            if (!(Application.Current is RFCApp app))
                return;
            DefaultsFileIO defaultsFile = new DefaultsFileIO(app.get_app_string(eRFC_AppStrings.DEFAULTS_DIRECTORY_NAME));
            if (read)
                defaultsFile.ReadDefaults(proj, this);
            else
                defaultsFile.WriteDefaults(proj, this);
        }
        #region getters
        /// <summary>
        /// Gets the relevant parameters per type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        public static List<string> getRelevantParamsPerType(Type type)
        {
            // A type with no registered parameters gets a new empty list. The stored list is
            // returned itself, not a copy, so a caller that changes it changes the shared static
            // entry.
            if (displayParamsPerType.ContainsKey(type))
                return displayParamsPerType[type];
            else return new List<string>();
        }
        /// <summary>
        /// Gets the tree for type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>LORRAVIAPropertyTree.</returns>
        public RFCPropertyTree getTreeForType(Type type)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // A null type gives a tree with only its root.
            if (type == null)
                return tree;
            if (displayParamsPerType.ContainsKey(type))
                foreach (string p in displayParamsPerType[type])
                    tree.AddNodeToRoot(p);
            return tree;
        }
        /// <summary>
        /// Gets the type drawing pen.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>Pen.</returns>
        public Pen GetNodeTypeDrawingPen(Type nodeType)
        {
            // A null type gives a null pen. Callers that read Brush or Thickness from the result
            // will then throw, so they must not pass null.
            if (nodeType == null)
                return null;
            if (lineEntityPens.ContainsKey(nodeType))
                return lineEntityPens[nodeType];
            // Theme pens are keyed by the full type name from Type.ToString(), not by the Type
            // itself. Renaming a node type or moving it to another namespace changes the key it
            // looks up.
            if (ThemeControl.CurrentModePenDictionary.ContainsKey(nodeType.ToString()))
                return ThemeControl.CurrentModePenDictionary[nodeType.ToString()];

            // Fallback for a type that has neither a stored pen nor a theme pen. It is white at
            // thickness 1.0 with the default solid dash, and is frozen so it behaves like the
            // cached pens.
            var pen = new Pen(Brushes.White, CAD2DDisplaySettings.defaultLineThickness);
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Gets the color of the entity pen.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>Color.</returns>
        public Color GetEntityPenColor(Type nodeType)
        {
            // Only a SolidColorBrush gives a colour. Any other brush type makes the cast null, and
            // reading Color then throws.
            return (GetNodeTypeDrawingPen(nodeType).Brush as SolidColorBrush).Color;
        }
        /// <summary>
        /// Sets the color of the pen entity.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <param name="value">The value.</param>
        protected void SetPenEntityColor(Type nodeType, Color value)
        {
            // The parameters must be fetched or created before CreateNewEntityPen runs. That keeps
            // lineEntityToParamsLookup and lineEntityPens holding the same set of types.
            CAD2DDisplaySettings.LineEntityDrawParams lep = GetOrCreateTypeDrawingParameters(nodeType);
            lep.lineColor = value;
            lineEntityToParamsLookup[nodeType] = lep;

            // A frozen Pen cannot be changed, so a copy is made that keeps the current thickness
            // and dash and replaces only the brush. The brush is frozen before the pen so that the
            // whole pen, including its brush, becomes read-only and shareable.
            Pen pen = CreateNewEntityPen(nodeType);
            pen.Brush = new SolidColorBrush(value);
            pen.Brush.Freeze();
            pen.Freeze();
            lineEntityPens[nodeType] = pen;
        }
        /// <summary>
        /// Gets the line entity dash style.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>cadDashStyle.</returns>
        public cadDashStyle GetLineEntityDashStyle(Type nodeType)
        {
            // The conversion compares by reference against the shared DashStyles instances. A
            // custom DashStyle with the same dashes therefore reads back as Solid.
            return CADDashStyleFromDashStyle(GetNodeTypeDrawingPen(nodeType).DashStyle);
        }
        /// <summary>
        /// Sets the line entity dash style.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <param name="value">The value.</param>
        protected void SetLineEntityDashStyle(Type nodeType, cadDashStyle value)
        {
            // Same steps as SetPenEntityColor: record the parameters, then replace the cached pen
            // with a frozen copy that differs only in dash style.
            CAD2DDisplaySettings.LineEntityDrawParams lep = GetOrCreateTypeDrawingParameters(nodeType);
            lep.dashStyle = DashStyleFromCADDashStyle(value);
            lineEntityToParamsLookup[nodeType] = lep;

            Pen pen = CreateNewEntityPen(nodeType);
            pen.DashStyle = DashStyleFromCADDashStyle(value);
            pen.Freeze();
            lineEntityPens[nodeType] = pen;
        }
        /// <summary>
        /// Gets the line entity thickness.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>System.Double.</returns>
        public double GetLineEntityThickness(Type nodeType)
        {
            return GetNodeTypeDrawingPen(nodeType).Thickness;
        }
        /// <summary>
        /// Sets the line entity thickness.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <param name="value">The value.</param>
        protected void SetLineEntityThickness(Type nodeType, double value)
        {
            // Same steps as SetPenEntityColor: record the parameters, then replace the cached pen
            // with a frozen copy that differs only in thickness. The value is stored as given;
            // zero or a negative value is not checked here.
            CAD2DDisplaySettings.LineEntityDrawParams lep = GetOrCreateTypeDrawingParameters(nodeType);
            lep.lineThickness = value;
            lineEntityToParamsLookup[nodeType] = lep;

            Pen pen = CreateNewEntityPen(nodeType);
            pen.Thickness = value;
            pen.Freeze();
            lineEntityPens[nodeType] = pen;
        }
        /// <summary>
        /// Creates the new entity pen.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>Pen.</returns>
        protected Pen CreateNewEntityPen(Type nodeType)
        {
            // Copies brush, thickness and dash from the pen currently in effect. The result is
            // left unfrozen so the caller can change one property before freezing it.
            Pen currentpen = GetNodeTypeDrawingPen(nodeType);
            return new Pen()
            {
                Brush = currentpen.Brush,
                Thickness = currentpen.Thickness,
                DashStyle = currentpen.DashStyle,
            };
        }
        /// <summary>
        /// Gets the drawing parameters for a type, creating them from its current pen if needed.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>LineEntityDrawParams.</returns>
        public CAD2DDisplaySettings.LineEntityDrawParams GetOrCreateTypeDrawingParameters(Type nodeType)
        {
            if (!lineEntityToParamsLookup.ContainsKey(nodeType))
            {
                // The pen resolves in this order: a pen stored for the type, then the theme's pen
                // for the type's name, then a white fallback at defaultLineThickness.
                Pen currentpen = GetNodeTypeDrawingPen(nodeType);
                lineEntityToParamsLookup.Add(nodeType, new CAD2DDisplaySettings.LineEntityDrawParams((currentpen.Brush as SolidColorBrush).Color, currentpen.Thickness, currentpen.DashStyle));
                lineEntityPens.Add(nodeType, currentpen);
            }
            return lineEntityToParamsLookup[nodeType];
        }
        /// <summary>
        /// Gets the color of the grid.
        /// </summary>
        /// <value>The color of the grid.</value>
        [DisplayProperty("Grid Colour", "GridColor")]
        public Color GridColor
        {
            // Stored as the pen colour of ViewportGridEntity, so it shares the pen lookup and its
            // reset rules. After restore_defaults it reads the theme pen again.
            get => GetEntityPenColor(typeof(ViewportGridEntity));
            set
            {
                Type nodeType = typeof(ViewportGridEntity);
                // Setting an equal colour returns early, so no pen is created and no change event
                // is raised.
                if (GetEntityPenColor(nodeType) != value)
                {
                    SetPenEntityColor(nodeType, value);
                    RaisePropertyChanged(nameof(GridColor), value);
                }
            }
        }
        /// <summary>
        /// Gets or sets the size of the grid.
        /// </summary>
        /// <value>The size of the grid.</value>
        [DisplayProperty("Grid Point Size", "GridSize")]
        public double GridSize
        {
            get => _GridSize;
            set
            {
                if (_GridSize != value)
                {
                    _GridSize = value;
                    RaisePropertyChanged(nameof(GridSize));
                }
            }
        }
        /// <summary>
        /// Gets or sets the grid style.
        /// </summary>
        /// <value>The grid style.</value>
        [DisplayProperty("Grid Style", "GridStyle")]
        [ComboProperty(typeof(gridStyle))]
        [ResettingProperty]
        public gridStyle GridStyle
        {
            get => _GridStyle;
            set
            {
                if (_GridStyle != value)
                {
                    _GridStyle = value;
                    RaisePropertyChanged(nameof(GridStyle));
                }
            }
        }
        /// <summary>
        /// Gets or sets the type of the grid.
        /// </summary>
        /// <value>The type of the grid.</value>
        [DisplayProperty("Grid Define Type", "GridType")]
        [ComboProperty(typeof(gridType))]
        [ResettingProperty]
        public gridType GridType
        {
            get => _GridType;
            set
            {
                if (_GridType != value)
                {
                    _GridType = value;
                    RaisePropertyChanged(nameof(GridType));
                }
            }
        }
        /// <summary>
        /// Gets or sets the grid spacing x.
        /// </summary>
        /// <value>The grid spacing x.</value>
        [DisplayProperty("Horizontal Spacing", "GridSpacing_X")]
        public double GridSpacing_X
        {
            get => _GridSpacing_X;
            set
            {
                if (_GridSpacing_X != value)
                {
                    _GridSpacing_X = value;
                    RaisePropertyChanged(nameof(GridSpacing_X));
                }
            }
        }
        /// <summary>
        /// Gets or sets the grid spacing y.
        /// </summary>
        /// <value>The grid spacing y.</value>
        [DisplayProperty("Vertical Spacing", "GridSpacing_Y")]
        public double GridSpacing_Y
        {
            get => _GridSpacing_Y;
            set
            {
                if (_GridSpacing_Y != value)
                {
                    _GridSpacing_Y = value;
                    RaisePropertyChanged(nameof(GridSpacing_Y));
                }
            }
        }

        /// <summary>
        /// Gets the color of the polyline line.
        /// </summary>
        /// <value>The color of the polyline line.</value>
        [DisplayProperty("Polyline Colour", "PolylineLineColor")]
        public Color PolylineLineColor
        {
            // Backed by the Polyline2DNode pen, so it resets along with the other pen-based
            // properties.
            get => GetEntityPenColor(typeof(Polyline2DNode));
            set
            {
                Type nodeType = typeof(Polyline2DNode);
                if (GetEntityPenColor(nodeType) != value)
                {
                    SetPenEntityColor(nodeType, value);
                    RaisePropertyChanged(nameof(PolylineLineColor), value);
                }
            }
        }
        /// <summary>
        /// Gets the thickness of the polyline.
        /// </summary>
        /// <value>The thickness of the polyline.</value>
        [DisplayProperty("Polyline Thickness", "PolylineThickness")]
        public double PolylineThickness
        {
            get => GetLineEntityThickness(typeof(Polyline2DNode));
            set
            {
                Type nodeType = typeof(Polyline2DNode);
                // The doubles are compared exactly; any difference, however small, stores a new
                // pen.
                if (GetLineEntityThickness(nodeType) != value)
                {
                    SetLineEntityThickness(nodeType, value);
                    RaisePropertyChanged(nameof(PolylineThickness), value);
                }
            }
        }
        /// <summary>
        /// Gets the annotation default settings.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>AnnotationDisplaySettings.</returns>
        public AnnotationDisplaySettings GetAnnotationDefaultSettings(eAnnotationType type)
        {
            // Returns null for a type that was never added.
            if (annotationDSLookup.ContainsKey(type))
                return annotationDSLookup[type];
            return null;
        }
        /// <summary>
        /// Gets the annotation text box display settings.
        /// </summary>
        /// <value>The annotation text box display settings.</value>
        public AnnotationTextBoxDisplaySettings annotationTextBoxDisplaySettings
        {
            // Indexing throws KeyNotFoundException if the type is missing. The as cast gives null
            // if the stored object is of another class.
            get => annotationDSLookup[eAnnotationType.ANNOTATION_TEXT_BOX] as AnnotationTextBoxDisplaySettings;
        }
        /// <summary>
        /// Gets the annotation image display settings.
        /// </summary>
        /// <value>The annotation image display settings.</value>
        public AnnotationImageDisplaySettings annotationImageDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_IMAGE] as AnnotationImageDisplaySettings;
        }
        /// <summary>
        /// Gets the annotation axes display settings.
        /// </summary>
        /// <value>The annotation axes display settings.</value>
        public AnnotationAxesDisplaySettings annotationAxesDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_AXES] as AnnotationAxesDisplaySettings;
        }
        /// <summary>
        /// Gets the annotation arrow display settings.
        /// </summary>
        /// <value>The annotation arrow display settings.</value>
        public AnnotationArrowDisplaySettings annotationArrowDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_ARROW] as AnnotationArrowDisplaySettings;
        }
        /// <summary>
        /// Gets the annotation polyline display settings.
        /// </summary>
        /// <value>The annotation polyline display settings.</value>
        public AnnotationPolylineDisplaySettings annotationPolylineDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_POLYLINE] as AnnotationPolylineDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation polygon display settings.
        /// </summary>
        /// <value>The annotation polygon display settings.</value>
        public AnnotationPolylineDisplaySettings annotationPolygonDisplaySettings
        {
            // POLYGON holds an AnnotationFillablePolyDisplaySetttings. This getter casts it to
            // AnnotationPolylineDisplaySettings, so the result is null unless that class derives
            // from the polyline one.
            get => annotationDSLookup[eAnnotationType.ANNOTATION_POLYGON] as AnnotationPolylineDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation circle display settings.
        /// </summary>
        /// <value>The annotation circle display settings.</value>
        public AnnotationPolylineDisplaySettings annotationCircleDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_CIRCLE] as AnnotationPolylineDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation rect display settings.
        /// </summary>
        /// <value>The annotation rect display settings.</value>
        public AnnotationPolylineDisplaySettings annotationRectDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_RECTANGLE] as AnnotationPolylineDisplaySettings;
        }
        /// <summary>
        /// Gets the annotation line display settings.
        /// </summary>
        /// <value>The annotation line display settings.</value>
        public AnnotationLineDisplaySettings annotationLineDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_LINE] as AnnotationLineDisplaySettings;
        }
        /// <summary>
        /// Gets the annotation measure display settings.
        /// </summary>
        /// <value>The annotation measure display settings.</value>
        public AnnotationMeasureDisplaySettings annotationMeasureDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_MEASURE] as AnnotationMeasureDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation dim length display settings.
        /// </summary>
        /// <value>The annotation dim length display settings.</value>
        public AnnotationDimLengthDisplaySettings annotationDimLengthDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_DIM_LENGTH] as AnnotationDimLengthDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation dim x display settings.
        /// </summary>
        /// <value>The annotation dim x display settings.</value>
        public AnnotationDimLengthDisplaySettings annotationDimXDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_DIM_X] as AnnotationDimLengthDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation dim y display settings.
        /// </summary>
        /// <value>The annotation dim y display settings.</value>
        public AnnotationDimLengthDisplaySettings annotationDimYDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_DIM_Y] as AnnotationDimLengthDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation dim ratio display settings.
        /// </summary>
        /// <value>The annotation dim ratio display settings.</value>
        public AnnotationDimRatioDisplaySettings annotationDimRatioDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_DIM_RATIO] as AnnotationDimRatioDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation dim angle display settings.
        /// </summary>
        /// <value>The annotation dim angle display settings.</value>
        public AnnotationDimAngleDisplaySettings annotationDimAngleDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_DIM_ANGLE] as AnnotationDimAngleDisplaySettings;
        }

        /// <summary>
        /// Gets the annotation property table display settings.
        /// </summary>
        /// <value>The annotation property table display settings.</value>
        public AnnotationPropertyTableDisplaySettings annotationPropertyTableDisplaySettings
        {
            get => annotationDSLookup[eAnnotationType.ANNOTATION_PROPERTYTABLE] as AnnotationPropertyTableDisplaySettings;
        }
        #endregion
        #region get/set properties
        /// <summary>
        /// Gets or sets a value indicating whether [visualize by groups].
        /// </summary>
        /// <value><c>true</c> if [visualize by groups]; otherwise, <c>false</c>.</value>
        [DisplayProperty("Enable Grouping", "VisualizeByGroups")]
        public bool VisualizeByGroups
        {
            get => _VisualizeByGroups;
            set
            {
                if (_VisualizeByGroups != value)
                {
                    bool old = _VisualizeByGroups;
                    _VisualizeByGroups = value;
                    RaisePropertyChanged(nameof(VisualizeByGroups), old, value);
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [draw ruler].
        /// </summary>
        /// <value><c>true</c> if [draw ruler]; otherwise, <c>false</c>.</value>
        [DisplayProperty("Draw Ruler", "DrawRuler")]
        public bool DrawRuler
        {
            get => _DrawRuler;
            set
            {
                if (_DrawRuler != value)
                {
                    bool old = _DrawRuler;
                    _DrawRuler = value;
                    RaisePropertyChanged(nameof(DrawRuler), old, value);
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [draw bounds rect].
        /// </summary>
        /// <value><c>true</c> if [draw bounds rect]; otherwise, <c>false</c>.</value>
        [DisplayProperty("Draw Rectangle Showing Selected Extents", "DrawBoundsRect")]
        public bool DrawBoundsRect
        {
            get => _DrawBoundsRect;
            set
            {
                if (_DrawBoundsRect != value)
                {
                    bool old = _DrawBoundsRect;
                    _DrawBoundsRect = value;
                    RaisePropertyChanged(nameof(DrawBoundsRect), old, value);
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [show length for constructing polyline].
        /// </summary>
        /// <value><c>true</c> if [show length for constructing polyline]; otherwise, <c>false</c>.</value>
        [DisplayProperty("Show segment length while drawing", "ShowLengthForConstructingPolyline")]
        public bool ShowLengthForConstructingPolyline
        {
            get => _ShowLengthForConstructingPolyline;
            set
            {
                if (_ShowLengthForConstructingPolyline != value)
                {
                    bool old = _ShowLengthForConstructingPolyline;
                    _ShowLengthForConstructingPolyline = value;
                    RaisePropertyChanged(nameof(ShowLengthForConstructingPolyline), old, value);
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [show angle for constructing polyline].
        /// </summary>
        /// <value><c>true</c> if [show angle for constructing polyline]; otherwise, <c>false</c>.</value>
        [DisplayProperty("Show segment angles while drawing", "ShowAngleForConstructingPolyline")]
        public bool ShowAngleForConstructingPolyline
        {
            get => _ShowAngleForConstructingPolyline;
            set
            {
                if (_ShowAngleForConstructingPolyline != value)
                {
                    bool old = _ShowAngleForConstructingPolyline;
                    _ShowAngleForConstructingPolyline = value;
                    RaisePropertyChanged(nameof(ShowAngleForConstructingPolyline), old, value);
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [show last vertex coordinates].
        /// </summary>
        /// <value><c>true</c> if [show last vertex coordinates]; otherwise, <c>false</c>.</value>
        [DisplayProperty("Coordinates of Last Vertex", "ShowLastVertexCoordinates")]
        public bool ShowLastVertexCoordinates
        {
            get => _ShowLastVertexCoordinates;
            set
            {
                if (_ShowLastVertexCoordinates != value)
                {
                    bool old = _ShowLastVertexCoordinates;
                    _ShowLastVertexCoordinates = value;
                    RaisePropertyChanged(nameof(ShowLastVertexCoordinates), old, value);
                }
            }
        }
        /// <summary>
        /// Gets or sets the command prompt dock.
        /// </summary>
        /// <value>The command prompt dock.</value>
        public viewContentAlignment CommandPromptDock
        {
            get => _CommandPromptDock;
            set
            {
                // Unlike the other setters, this one has no equality check, so it raises
                // PropertyChanged even when the value is unchanged.
                _CommandPromptDock = value;
                RaisePropertyChanged(nameof(CommandPromptDock));
            }
        }
        /// <summary>
        /// The drawing performance
        /// </summary>
        private bool _drawingPerformance;
        /// <summary>
        /// Gets or sets a value indicating whether [drawing performance].
        /// </summary>
        /// <value><c>true</c> if [drawing performance]; otherwise, <c>false</c>.</value>
        [DisplayProperty("Drawing Performance", "DrawingPerformance")]
        public bool DrawingPerformance
        {
            get => _drawingPerformance;
            set
            {
                if (_drawingPerformance != value)
                {
                    _drawingPerformance = value;
                    RaisePropertyChanged(nameof(DrawingPerformance));
                }
            }
        }
        /// <summary>
        /// The materials mesh elements
        /// </summary>
        private bool _MaterialsMeshElements;
        /// <summary>
        /// Gets or sets a value indicating whether [materials mesh elements].
        /// </summary>
        /// <value><c>true</c> if [materials mesh elements]; otherwise, <c>false</c>.</value>
        [DisplayProperty("Show Elements", "MaterialsMeshElements")]
        public bool MaterialsMeshElements
        {
            get => _MaterialsMeshElements;
            set
            {
                if (_MaterialsMeshElements != value)
                {
                    var old = _MaterialsMeshElements;
                    _MaterialsMeshElements = value;
                    RaisePropertyChanged(nameof(MaterialsMeshElements), old, value);
                }
            }
        }
        /// <summary>
        /// The materials mesh edge color
        /// </summary>
        private Color _MaterialsMeshEdgeColor;
        /// <summary>
        /// Gets or sets the color of the materials mesh edge.
        /// </summary>
        /// <value>The color of the materials mesh edge.</value>
        [DisplayProperty("Mesh Edge Colour", "MaterialsMeshEdgeColor")]
        public Color MaterialsMeshEdgeColor
        {
            get => _MaterialsMeshEdgeColor;
            set
            {
                if (_MaterialsMeshEdgeColor != value)
                {
                    var old = _MaterialsMeshEdgeColor;
                    _MaterialsMeshEdgeColor = value;
                    RaisePropertyChanged(nameof(MaterialsMeshEdgeColor), old, value);
                }
            }
        }
        #endregion
        #region DAL related methods
        /// <summary>
        /// Froms the XML.
        /// </summary>
        /// <param name="xElement">The x element.</param>
        /// <param name="xDoc">The x document.</param>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Each item falls back to the current value when it is missing from the XML, so older
            // files load without losing settings.
            base.fromXML(xElement, xDoc);
            this.CommandPromptDock = xElement.Item("CommandPromptDock", this.CommandPromptDock);
            // Goes through the property setter, so a changed colour stores a per-type pen override
            // for the grid.
            this.GridColor = xElement.Item("GridColor", this.GridColor);
            this.GridSize = xElement.Item("GridSize", this.GridSize);
            this.GridStyle = xElement.Item("GridStyle", this.GridStyle);
            this.GridType = xElement.Item("GridType", this.GridType);
            this.GridSpacing_X = xElement.Item("GridSpacing_X", this.GridSpacing_X);
            this.GridSpacing_Y = xElement.Item("GridSpacing_Y", this.GridSpacing_Y);
            this.PolylineLineColor = xElement.Item("PolylineLineColor", this.PolylineLineColor);
            this.PolylineThickness = xElement.Item("PolylineThickness", this.PolylineThickness);
            this.DrawingPerformance = xElement.Item("DrawingPerformance", this.DrawingPerformance);
            this.MaterialsMeshEdgeColor = xElement.Item("MaterialsMeshEdgeColor", this.MaterialsMeshEdgeColor);
            this.MaterialsMeshElements = xElement.Item("MaterialsMeshElements", this.MaterialsMeshElements);
            this.DrawBoundsRect = xElement.Item("DrawBoundsRect", this.DrawBoundsRect);
            this.DrawRuler = xElement.Item("DrawRuler", this.DrawRuler);
            this.VisualizeByGroups = xElement.Item("VisualizeByGroups", this.VisualizeByGroups);
            this.ShowLengthForConstructingPolyline = xElement.Item("ShowLengthForConstructingPolyline", this.ShowLengthForConstructingPolyline);
            this.ShowAngleForConstructingPolyline = xElement.Item("ShowAngleForConstructingPolyline", this.ShowAngleForConstructingPolyline);
            this.ShowLastVertexCoordinates = xElement.Item("ShowLastVertexCoordinates", this.ShowLastVertexCoordinates);
        }
        /// <summary>
        /// Toes the XML.
        /// </summary>
        /// <param name="xElement">The XML element.</param>
        /// <param name="xDoc">The x document.</param>
        /// <returns>XElement.</returns>
        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            base.toXML(xElement, xDoc);
            // The keys and the set of items written here must match fromXML. A key present in only
            // one of the two is either lost when saving or never read when loading.
            xElement.Item("CommandPromptDock", this.CommandPromptDock);
            xElement.Item("GridColor", this.GridColor);
            xElement.Item("GridSize", this.GridSize);
            xElement.Item("GridStyle", this.GridStyle);
            xElement.Item("GridType", this.GridType);
            xElement.Item("GridSpacing_X", this.GridSpacing_X);
            xElement.Item("GridSpacing_Y", this.GridSpacing_Y);
            xElement.Item("PolylineLineColor", this.PolylineLineColor);
            xElement.Item("PolylineThickness", this.PolylineThickness);
            xElement.Item("DrawingPerformance", this.DrawingPerformance);
            xElement.Item("MaterialsMeshEdgeColor", this.MaterialsMeshEdgeColor);
            xElement.Item("MaterialsMeshElements", this.MaterialsMeshElements);
            xElement.Item("DrawBoundsRect", this.DrawBoundsRect);
            xElement.Item("DrawRuler", this.DrawRuler);
            xElement.Item("VisualizeByGroups", this.VisualizeByGroups);
            xElement.Item("ShowLengthForConstructingPolyline", this.ShowLengthForConstructingPolyline);
            xElement.Item("ShowAngleForConstructingPolyline", this.ShowAngleForConstructingPolyline);
            xElement.Item("ShowLastVertexCoordinates", this.ShowLastVertexCoordinates);
            return xElement;
        }
        #endregion

        /// <summary>
        /// Builds the tree.
        /// </summary>
        /// <param name="proj">The proj.</param>
        /// <returns>LORRAVIAPropertyTree.</returns>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            return tree;
        }
        /// <summary>
        /// Builds the annotation tree.
        /// </summary>
        /// <param name="proj">The proj.</param>
        /// <returns>LORRAVIAPropertyTree.</returns>
        protected RFCPropertyTree buildAnnotationTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            foreach (var kvp in this.annotationDSLookup)
            {
                // Each annotation type becomes a root node named by the description of its enum
                // value, with the type's own settings tree added below it.
                int root = tree.AddNodeToRoot(EnumViewConverter.GetEnumDescription(kvp.Key));
                RFCPropertyTree subTree = kvp.Value.buildTree(proj);
                if (subTree.GetRootNode() is RFCPropertyNode pnr)
                {
                    // The root of each subtree is bound to the property that exposes its settings,
                    // so the names must match the getters above exactly. A type missing from the
                    // switch gets an empty name.
                    string varname = "";
                    switch (kvp.Key)
                    {
                        case eAnnotationType.ANNOTATION_ARROW: varname = "annotationArrowDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_TEXT_BOX: varname = "annotationTextBoxDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_AXES: varname = "annotationAxesDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_IMAGE: varname = "annotationImageDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_POLYLINE: varname = "annotationPolylineDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_POLYGON: varname = "annotationPolygonDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_DIM_LENGTH: varname = "annotationDimLengthDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_DIM_X: varname = "annotationDimXDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_DIM_Y: varname = "annotationDimYDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_DIM_ANGLE: varname = "annotationDimAngleDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_DIM_RATIO: varname = "annotationDimRatioDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_LINE: varname = "annotationLineDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_MEASURE: varname = "annotationMeasureDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_RECTANGLE: varname = "annotationRectDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_CIRCLE: varname = "annotationCircleDisplaySettings"; break;
                        case eAnnotationType.ANNOTATION_PROPERTYTABLE: varname = "annotationPropertyTableDisplaySettings"; break;
                    }
                    pnr.thisVariableName = varname;
                }
                tree.AddSubTreeAsChild(root, subTree);
            }
            return tree;
        }
        /// <summary>
        /// Gets the front layers.
        /// </summary>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        public virtual List<int> GetFrontLayers()
        {
            // The base class has no front layers; a derived class can override this to supply
            // them.
            return new List<int>();
        }
        /// <summary>
        /// Gets the rear layers.
        /// </summary>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        public virtual List<int> GetRearLayers()
        {
            // The base class has no rear layers; a derived class can override this to supply them.
            return new List<int>();
        }
    }
}
