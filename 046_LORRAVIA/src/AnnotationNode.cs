/*
 * Holds annotation nodes for the 3D graph and the parameter objects that describe how each
 * annotation is drawn and stored. An AnnotationNode carries an AnnotationParameters instance in
 * Params, and SetVertices moves the annotation entity's vertices and flags VertexUpdate on those
 * parameters. CreateNewParameters picks one of four parameter classes from the annotation type.
 * Each subclass fills its defaults in init_vars, which the base constructor calls after storing
 * the type, so overrides can switch on it. Serialization writes base fields first and each
 * subclass appends its own, and readers consume them in the same order, so writers and readers
 * must change together.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Point3D = devDept.Geometry.Point3D;

namespace LORRAVIA
{
    /// <summary>
    /// Derived class of GeometryNode base class. 
    /// </summary>
    public class AnnotationNode : GeometryNode
    {
        /// <summary>
        /// Assigned to FileLabel by init for every annotation node.
        /// </summary>
        public const string ANNOTATION_FILE_LABEL = "AnnotationNode";


        /// <param name="uid">id of the node</param>
        /// <param name="name">name of the node</param>
        /// <param name="origEntity">origEntity of the annotation</param>
        /// <param name="cleanEntity">cleanEntity of the annotation</param>
        /// <param name="label">label of the annotation</param>
        /// <param name="graph">the 3d control</param>
        public AnnotationNode(string uid, String name, Entity origEntity, Entity cleanEntity, LabelModel label, CAD3DGraph graph, EntityLevel appliedon, AnnotationParameters parameters)
            : base(uid, name, origEntity, cleanEntity, label, graph, true, false)
        {
            // Runs before AppliedOn and Params are set, so label, role and default property exist
            // whatever follows.
            init();

            this.AppliedOn = appliedon;

            this.Params = parameters;
        }

        /// <summary>
        /// Builds a node that is not tied to any entity level; AppliedOn is forced to NONE.
        /// </summary>
        public AnnotationNode(string uid, String name, Entity origEntity, Entity cleanEntity, CAD3DGraph graph, AnnotationParameters parameters)
            : base(uid, name, origEntity, cleanEntity, graph, true, false)
        {
            init();
            this.Params = parameters;
            AppliedOn = EntityLevel.NONE;
        }

        /// <summary>
        /// Initialize FileLabel, Role, & AppliedProperties
        /// </summary>
        private void init()
        {
            // Shared by both constructors so each annotation node gets the same label, role and
            // default property.
            base.FileLabel = ANNOTATION_FILE_LABEL;
            this.Role = CAD3DGraph.ANNOTATION_ROLE;

            // A transparent dummy becomes the default applied property, so a lookup for any stage
            // returns this value instead of nothing.
            DummyProperty dummy = new DummyProperty(Colors.Transparent);
            AppliedProperties.SetDefaultValue(dummy);
        }

        /// <summary>
        /// Only this class and subclasses can change the level after construction.
        /// </summary>
        public EntityLevel AppliedOn { get; protected set; }

        /// <summary>
        /// Call this function to update the vertices positions of 3d annotation (used in node graph)
        /// </summary>
        /// <param name="newPoints"></param>
        public void SetVertices(Point3D[] newPoints)
        {
            // With no entity, the vertex move is skipped but the parameters are still flagged
            // below.
            if (Entity != null)
            {
                this.Entity.Vertices = newPoints;
            }

            if (Params != null)
            {
                // Goes through the property setter, so listeners on Params get a VertexUpdate
                // change notification.
                Params.VertexUpdate = true;
            }
        }

        /// <summary>
        /// Lets a property grid expand the parameters into their own editable fields.
        /// </summary>
        [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public AnnotationParameters Params { get; set; }
    }

    /// <summary>
    /// Base definition for all the annotation parameter objects. 
    /// </summary>
    public class AnnotationParameters : ViewOptionsBase, ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Written out by the hierarchical serializer as the first field of every parameter object.
        /// </summary>
        private eAnnotationType _type;
        private bool _vertexUpdate;
        private Point3D _head;
        private Point3D _tail;
        /// <summary>
        /// Nullable so bound check boxes can show an undetermined state; the constructor starts it
        /// at false.
        /// </summary>
        private System.Nullable<bool> _is_bounding_box;
        private System.Windows.Media.Color _colour;

        /// <summary>
        /// Maps an annotation type to its parameter class: arrows, polylines and polygons get line
        /// settings; labels, legends and text boxes get text settings; dimension types get both;
        /// axes get their own class; images get the plain base class.
        /// </summary>
        public static AnnotationParameters CreateNewParameters(eAnnotationType annotation_type)
        {
            switch (annotation_type)
            {
                case eAnnotationType.ANNOTATION_ARROW:
                    return new AnnotationWithLineParameters(annotation_type);

                case eAnnotationType.ANNOTATION_AXES:
                    return new AnnotationAxisParameters(annotation_type);

                case eAnnotationType.ANNOTATION_DIM_LENGTH:
                case eAnnotationType.ANNOTATION_DIM_X:
                case eAnnotationType.ANNOTATION_DIM_Y:
                case eAnnotationType.ANNOTATION_DIM_Z:
                case eAnnotationType.ANNOTATION_DIM_ANGLE:
                case eAnnotationType.ANNOTATION_DIM_SMART:
                    return new AnnotationWithLineAndTextParameters(annotation_type);

                case eAnnotationType.ANNOTATION_IMAGE:
                    return new AnnotationParameters(annotation_type);

                case eAnnotationType.ANNOTATION_LEGEND:
                case eAnnotationType.ANNOTATION_LABEL:
                    return new AnnotationWithTextParameters(annotation_type);

                case eAnnotationType.ANNOTATION_POLYLINE:
                case eAnnotationType.ANNOTATION_POLYGON:
                    return new AnnotationWithLineParameters(annotation_type);

                case eAnnotationType.ANNOTATION_TEXT_BOX:
                    return new AnnotationWithTextParameters(annotation_type);

                // An unrecognised type yields base parameters typed as an arrow, not the requested
                // type.
                default:
                    return new AnnotationParameters(eAnnotationType.ANNOTATION_ARROW);
            }
        }

        /// <summary>
        /// Sets zero head and tail points, an opaque black colour and no bounding box, then runs
        /// init_vars for subclass defaults.
        /// </summary>
        public AnnotationParameters(eAnnotationType annotation_type = eAnnotationType.ANNOTATION_ARROW) : base()
        {
            _head = new Point3D(0d, 0d, 0d);
            _tail = new Point3D(0d, 0d, 0d);
            // Must be stored before init_vars, because overrides switch on type to choose arrow
            // defaults.
            _type = annotation_type;
            _is_bounding_box = false;
            Colour = Color.FromArgb(255, 0, 0, 0);
            // Virtual call from the constructor: a subclass override runs before that subclass's
            // constructor body and field initialisers for it have run.
            init_vars();
        }

        protected virtual void init_vars() { }

        /// <summary>
        /// Does nothing here; subclasses override it to recolour their text and line settings.
        /// </summary>
        public virtual void ChangeTheme(Color text, Color back_color) { }

        /// <summary>
        /// Builds a pack resource path to the icon for the current type; every dimension and axes
        /// type, and any unknown type, share the measure icon.
        /// </summary>
        public string GetContextIndependentIconPath()
        {
            // Pack URI prefix into the ScientificComputing assembly's entity icons folder.
            string path = @"/ScientificComputing;component/Icons/Entities/";

            switch (_type)
            {
                case eAnnotationType.ANNOTATION_ARROW:
                    path += @"tool_arrow.ico";
                    break;

                case eAnnotationType.ANNOTATION_AXES:
                    path += @"tool_measure.ico";
                    break;

                case eAnnotationType.ANNOTATION_DIM_ANGLE:
                    path += @"tool_measure.ico";
                    break;

                case eAnnotationType.ANNOTATION_DIM_LENGTH:
                    path += @"tool_measure.ico";
                    break;

                case eAnnotationType.ANNOTATION_DIM_SMART:
                    path += @"tool_measure.ico";
                    break;

                case eAnnotationType.ANNOTATION_DIM_X:
                    path += @"tool_measure.ico";
                    break;

                case eAnnotationType.ANNOTATION_DIM_Y:
                    path += @"tool_measure.ico";
                    break;

                case eAnnotationType.ANNOTATION_DIM_Z:
                    path += @"tool_measure.ico";
                    break;

                case eAnnotationType.ANNOTATION_IMAGE:
                    path += @"tool_image.ico";
                    break;

                case eAnnotationType.ANNOTATION_LABEL:
                    path += @"tool_text.ico";
                    break;

                case eAnnotationType.ANNOTATION_LEGEND:
                    path += @"tool_text.ico";
                    break;

                case eAnnotationType.ANNOTATION_POLYGON:
                    path += @"tool_polygon.ico";
                    break;

                case eAnnotationType.ANNOTATION_POLYLINE:
                    path += @"tool_polyline.ico";
                    break;

                case eAnnotationType.ANNOTATION_TEXT_BOX:
                    path += @"tool_text.ico";
                    break;

                default:
                    path += @"tool_measure.ico";
                    break;
            }

            return path;
        }

        /// <summary>
        /// Returns the display name for the current type, or "Annotation" for any type not listed.
        /// </summary>
        public string GetNameByType()
        {
            switch (_type)
            {
                case eAnnotationType.ANNOTATION_ARROW:
                    return "Arrow";

                case eAnnotationType.ANNOTATION_AXES:
                    return "Axes";

                case eAnnotationType.ANNOTATION_DIM_ANGLE:
                    return "Dimension Angle";

                case eAnnotationType.ANNOTATION_DIM_LENGTH:
                    return "Dimension Length";

                case eAnnotationType.ANNOTATION_DIM_SMART:
                    return "Smart Dimension";

                case eAnnotationType.ANNOTATION_DIM_X:
                    return "Dimension X";

                case eAnnotationType.ANNOTATION_DIM_Y:
                    return "Dimension Y";

                case eAnnotationType.ANNOTATION_DIM_Z:
                    return "Dimension Z";

                case eAnnotationType.ANNOTATION_IMAGE:
                    return "Image";

                case eAnnotationType.ANNOTATION_LABEL:
                    return "Label";

                case eAnnotationType.ANNOTATION_LEGEND:
                    return "Legend";

                case eAnnotationType.ANNOTATION_POLYGON:
                    return "Polygon";

                case eAnnotationType.ANNOTATION_POLYLINE:
                    return "Polyline";

                case eAnnotationType.ANNOTATION_TEXT_BOX:
                    return "Text Box";

                default:
                    return "Annotation";
            }
        }

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public eAnnotationType type
        {
            get { return this._type; }
            set
            {
                this._type = value;
                RaisePropertyChanged("type");
            }
        }

        /// <summary>
        /// Set to true by AnnotationNode.SetVertices to signal that the entity's vertices were
        /// replaced.
        /// </summary>
        public bool VertexUpdate
        {
            get { return this._vertexUpdate; }
            set
            {
                this._vertexUpdate = value;
                RaisePropertyChanged("VertexUpdate");
            }
        }

        /// <summary>
        /// The head and tail setters replace the whole point and always notify.
        /// </summary>
        [Category("Coordinates")]
        [DisplayName("1st Point")]
        public Point3D head
        {
            get { return this._head; }
            set
            {
                this._head = value;
                RaisePropertyChanged("head");
            }
        }

        [Category("Coordinates")]
        [DisplayName("2nd Point")]
        public Point3D tail
        {
            get { return _tail; }
            set
            {
                _tail = value;
                RaisePropertyChanged("tail");
            }
        }

        public bool? is_bounding_box
        {
            get { return _is_bounding_box; }
            set
            {
                _is_bounding_box = value;
                RaisePropertyChanged("is_bounding_box");
            }
        }

        /// <summary>
        /// Unlike most setters here, assigning the same colour returns early with no notification.
        /// </summary>
        [SearchableProperty(true, true)]
        [DisplayProperty(null, "Colour")]
        public virtual System.Windows.Media.Color Colour
        {
            get { return _colour; }
            set
            {
                if (this._colour == value) { return; }
                this._colour = value;
                RaisePropertyChanged("Colour");
            }
        }

        /// <summary>
        /// Reads the bounding-box flag, then tail, then head from a binary stream; the type is not
        /// read here, so it keeps its constructor value.
        /// </summary>
        public virtual void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            this._is_bounding_box = reader.ReadBoolean();

            this._tail = SerialHierarchicalDocumentWithMetadataExtension.pointFromBinary(reader);

            this._head = SerialHierarchicalDocumentWithMetadataExtension.pointFromBinary(reader);
        }
        /// <summary>
        /// Reads type, bounding-box flag, tail and head in exactly the order toSerialObject writes
        /// them; subclasses read their extra fields after calling this.
        /// </summary>
        public virtual void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            this._type = shObject.ReadEnum<eAnnotationType>();

            this._is_bounding_box = shObject.ReadBoolean();

            this._tail = shDoc.pointFromBinary();

            this._head = shDoc.pointFromBinary();
        }

        /// <summary>
        /// Writes type, bounding-box flag, tail and head; overrides call this first and then append
        /// their own fields.
        /// </summary>
        public virtual SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.WriteEnum(this._type);

            shObject.Write((bool)this._is_bounding_box);

            shDoc.pointToBinary(this._tail);

            shDoc.pointToBinary(this._head);

            return shObject;
        }
    }

    /// <summary>
    /// Parameters for annotations that show text: labels, legends and text boxes, and as a base
    /// class for dimensions.
    /// </summary>
    public class AnnotationWithTextParameters : AnnotationParameters
    {
        private Color _text_color;
        private Color _text_bk_color;
        private System.Nullable<bool> _text_outline;
        private string _text;
        private string _font_name;
        private float _font_size;
        private string _font_style;

        /// <summary>
        /// The type was already stored by the base constructor; setting it again here raises a type
        /// change notification.
        /// </summary>
        public AnnotationWithTextParameters(eAnnotationType annotation_type) : base(annotation_type)
        {
            this.type = annotation_type;
        }

        /// <summary>
        /// Defaults to 12-point regular Arial "Sample text", outlined, with both text and
        /// background colour set to white.
        /// </summary>
        protected override void init_vars()
        {
            base.init_vars();

            _font_name = "Arial";
            _font_size = 12;
            _font_style = "Regular";
            _text = "Sample text";
            _text_color = Colors.White;
            _text_bk_color = Colors.White;
            _text_outline = true;
        }

        /// <summary>
        /// Writes the fields directly, so no change notifications are raised.
        /// </summary>
        public override void ChangeTheme(Color text, Color back_color)
        {
            this._text_color = text;
            this._text_bk_color = back_color;
        }

        [System.ComponentModel.Category("Text")]
        [DisplayName("Text Color")]
        public Color text_color
        {
            get { return _text_color; }
            set
            {
                Color old_color = this._text_color;
                this._text_color = value;
                // Notifies only when the colour actually changes; the same pattern is used by the
                // other setters that keep an old value.
                if (old_color != value) RaisePropertyChanged("text_color");
            }
        }

        [System.ComponentModel.Category("Text")]
        [DisplayName("Text Background Color")]
        public Color text_bk_color
        {
            get { return _text_bk_color; }
            set
            {
                Color old_color = this._text_bk_color;
                this._text_bk_color = value;
                if (old_color != value) RaisePropertyChanged("text_bk_color");
            }
        }

        [System.ComponentModel.Category("Text")]
        [DisplayName("Outlined")]
        public System.Nullable<bool> text_outline
        {
            get { return _text_outline; }
            set
            {
                System.Nullable<bool> old_state = _text_outline;
                // The chained assignment stores the new value and keeps it for comparison; null to
                // false counts as a change.
                System.Nullable<bool> new_state = _text_outline = value;
                if (old_state != new_state) RaisePropertyChanged("text_outline");
            }
        }

        [System.ComponentModel.Category("Text")]
        [DisplayName("Content")]
        public string text
        {
            get { return _text; }
            set
            {
                // Always notifies, even when the text is unchanged.
                this._text = value;
                RaisePropertyChanged("text");
            }
        }

        [System.ComponentModel.Category("Text")]
        [DisplayName("Font Name")]
        public string font_name
        {
            get { return _font_name; }
            set
            {
                this._font_name = value;
                // Always notifies and passes the new font name along with the property name.
                RaisePropertyChanged("font_name", value);
            }
        }

        [System.ComponentModel.Category("Text")]
        [DisplayName("Font Size")]
        public float font_size
        {
            get { return _font_size; }
            set
            {
                float old_size = this._font_size;
                this._font_size = value;
                if (old_size != value) RaisePropertyChanged("font_size");
            }
        }

        [System.ComponentModel.Category("Text")]
        [DisplayName("Font Style")]
        public string font_style
        {
            get { return _font_style; }
            set
            {
                string old_size = this._font_style;
                this._font_style = value;
                if (old_size != value) RaisePropertyChanged("font_style");
            }
        }

        /// <summary>
        /// Appends text, font name, size as a double, style, text RGB, background RGB and the
        /// outline flag after the base fields.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            shObject.Write(this._text);
            shObject.Write(this._font_name);
            shObject.Write((double)this._font_size);
            shObject.Write(this._font_style);
            // Colours are stored as three bytes each; the alpha channel is neither written nor
            // read.
            shObject.Write(this._text_color.R);
            shObject.Write(this._text_color.G);
            shObject.Write(this._text_color.B);
            shObject.Write(this._text_bk_color.R);
            shObject.Write(this._text_bk_color.G);
            shObject.Write(this._text_bk_color.B);
            shObject.Write((bool)this._text_outline);

            return shObject;
        }

        /// <summary>
        /// Reads the text fields in the same order toSerialObject writes them, after the base
        /// fields.
        /// </summary>
        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);

            this._text = shObject.ReadString();
            this._font_name = shObject.ReadString();
            this._font_size = (float)shObject.ReadDouble();
            this._font_style = shObject.ReadString();
            // Color is a struct held in a field, so setting channels here changes the stored
            // colour in place.
            this._text_color.R = shObject.ReadByte();
            this._text_color.G = shObject.ReadByte();
            this._text_color.B = shObject.ReadByte();
            this._text_bk_color.R = shObject.ReadByte();
            this._text_bk_color.G = shObject.ReadByte();
            this._text_bk_color.B = shObject.ReadByte();
            this._text_outline = shObject.ReadBoolean();
        }

        /// <summary>
        /// Binary-stream reader with the same field order as the hierarchical reader.
        /// </summary>
        public override void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            base.fromSerialObject(reader, version, idToObjectMap);

            this._text = reader.ReadString();
            this._font_name = reader.ReadString();
            this._font_size = (float)reader.ReadDouble();
            this._font_style = reader.ReadString();
            this._text_color.R = reader.ReadByte();
            this._text_color.G = reader.ReadByte();
            this._text_color.B = reader.ReadByte();
            this._text_bk_color.R = reader.ReadByte();
            this._text_bk_color.G = reader.ReadByte();
            this._text_bk_color.B = reader.ReadByte();
            this._text_outline = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// Parameters for line-based annotations: arrows, polylines and polygons.
    /// </summary>
    public class AnnotationWithLineParameters : AnnotationParameters
    {
        private System.Nullable<bool> _arrow_at_head;
        private System.Nullable<bool> _arrow_at_tail;
        private Color _line_color;
        /// <summary>
        /// As with the text class, re-setting type raises a notification for a value the base
        /// constructor already stored.
        /// </summary>
        public AnnotationWithLineParameters(eAnnotationType annotation_type) : base(annotation_type)
        {
            this.type = annotation_type;
        }

        /// <summary>
        /// Starts with no arrowheads and a black line, then adds a head arrow for arrows and arrows
        /// at both ends for length, smart and X/Y/Z dimensions.
        /// </summary>
        protected override void init_vars()
        {
            base.init_vars();

            _arrow_at_head = false;
            _arrow_at_tail = false;
            _line_color = Colors.Black;

            // Reads the type the base constructor stored before calling init_vars; a polyline or
            // polygon keeps both flags false.
            switch (this.type)
            {
                case eAnnotationType.ANNOTATION_ARROW:
                    this._arrow_at_head = true;
                    break;

                case eAnnotationType.ANNOTATION_DIM_LENGTH:
                case eAnnotationType.ANNOTATION_DIM_SMART:
                case eAnnotationType.ANNOTATION_DIM_X:
                case eAnnotationType.ANNOTATION_DIM_Y:
                case eAnnotationType.ANNOTATION_DIM_Z:
                    this._arrow_at_head = true;
                    this._arrow_at_tail = true;
                    break;
            }
        }

        [System.ComponentModel.Category("Arrow Style")]
        [DisplayName("Arrow At Head")]
        public System.Nullable<bool> arrow_at_head
        {
            get { return _arrow_at_head; }
            set
            {
                System.Nullable<bool> old_state = this._arrow_at_head;
                System.Nullable<bool> new_state = this._arrow_at_head = value;
                if (old_state != new_state) RaisePropertyChanged("arrow_at_head");
            }
        }

        [System.ComponentModel.Category("Arrow Style")]
        [DisplayName("Arrow At Tail")]
        public System.Nullable<bool> arrow_at_tail
        {
            get { return _arrow_at_tail; }
            set
            {
                System.Nullable<bool> old_state = this._arrow_at_tail;
                System.Nullable<bool> new_state = this._arrow_at_tail = value;
                if (old_state != new_state) RaisePropertyChanged("arrow_at_tail");
            }
        }

        [System.ComponentModel.Category("Line")]
        [DisplayName("Color")]
        public Color line_color
        {
            get { return _line_color; }
            set
            {
                Color old_color = this._line_color;
                this._line_color = value;
                if (old_color != value) RaisePropertyChanged("line_color");
            }
        }

        /// <summary>
        /// Only the first colour is used, as the line colour, through the notifying setter.
        /// </summary>
        public override void ChangeTheme(Color arrow, Color head)
        {
            this.line_color = arrow;
        }

        /// <summary>
        /// Appends the head and tail arrow flags and the line RGB bytes after the base fields.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            shObject.Write((bool)this._arrow_at_head);
            shObject.Write((bool)this._arrow_at_tail);
            shObject.Write(this._line_color.R);
            shObject.Write(this._line_color.G);
            shObject.Write(this._line_color.B);

            return shObject;
        }

        /// <summary>
        /// Reads the same five values in the order toSerialObject writes them.
        /// </summary>
        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);

            this._arrow_at_head = shObject.ReadBoolean();
            this._arrow_at_tail = shObject.ReadBoolean();
            this._line_color.R = shObject.ReadByte();
            this._line_color.G = shObject.ReadByte();
            this._line_color.B = shObject.ReadByte();
        }

        public override void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            base.fromSerialObject(reader, version, idToObjectMap);

            this._arrow_at_head = reader.ReadBoolean();
            this._arrow_at_tail = reader.ReadBoolean();
            this._line_color.R = reader.ReadByte();
            this._line_color.G = reader.ReadByte();
            this._line_color.B = reader.ReadByte();
        }
    }

    /// <summary>
    /// Parameters for dimension annotations, holding text settings plus its own arrow, line,
    /// decimal-place and units fields.
    /// </summary>
    public class AnnotationWithLineAndTextParameters : AnnotationWithTextParameters
    {
        private int _num_decimal_places;
        private System.Nullable<bool> _show_units;
        private System.Nullable<bool> _arrow_at_head;
        private System.Nullable<bool> _arrow_at_tail;
        private Color _line_color;
        /// <summary>
        /// Unlike its siblings, this constructor does not set the type again, so creating one
        /// raises no type notification.
        /// </summary>
        public AnnotationWithLineAndTextParameters(eAnnotationType annotation_type) : base(annotation_type)
        {

        }

        /// <summary>
        /// After the text defaults, sets no arrowheads, black line, three decimal places and units
        /// hidden; the five dimension types get arrows at both ends and show units.
        /// </summary>
        protected override void init_vars()
        {
            base.init_vars();

            _arrow_at_head = false;
            _arrow_at_tail = false;
            _line_color = Colors.Black;
            _num_decimal_places = 3;
            _show_units = false;

            // The angle dimension is not listed, so it keeps no arrowheads and hides units.
            switch (this.type)
            {
                case eAnnotationType.ANNOTATION_ARROW:
                    this._arrow_at_head = true;
                    break;

                case eAnnotationType.ANNOTATION_DIM_LENGTH:
                case eAnnotationType.ANNOTATION_DIM_SMART:
                case eAnnotationType.ANNOTATION_DIM_X:
                case eAnnotationType.ANNOTATION_DIM_Y:
                case eAnnotationType.ANNOTATION_DIM_Z:
                    this._arrow_at_head = true;
                    this._arrow_at_tail = true;
                    this._show_units = true;
                    break;

            }
        }

        /// <summary>
        /// Any int is accepted; no range is enforced here.
        /// </summary>
        [System.ComponentModel.Category("Text")]
        [DisplayName("Decimal Places")]
        public int num_decimal_places
        {
            get { return _num_decimal_places; }
            set
            {
                int old_num = this._num_decimal_places;
                this._num_decimal_places = value;
                if (old_num != value) RaisePropertyChanged("num_decimal_places");
            }
        }

        [System.ComponentModel.Category("Text")]
        [DisplayName("Show Units")]
        public System.Nullable<bool> show_units
        {
            get { return _show_units; }
            set
            {
                System.Nullable<bool> old_state = this._show_units;
                System.Nullable<bool> new_state = this._show_units = value;
                if (old_state != new_state) RaisePropertyChanged("show_units");
            }
        }

        [System.ComponentModel.Category("Arrow Style")]
        [DisplayName("Arrow At Head")]
        public System.Nullable<bool> arrow_at_head
        {
            get { return _arrow_at_head; }
            set
            {
                System.Nullable<bool> old_state = this._arrow_at_head;
                System.Nullable<bool> new_state = this._arrow_at_head = value;
                if (old_state != new_state) RaisePropertyChanged("arrow_at_head");
            }
        }

        [System.ComponentModel.Category("Arrow Style")]
        [DisplayName("Arrow At Tail")]
        public System.Nullable<bool> arrow_at_tail
        {
            get { return _arrow_at_tail; }
            set
            {
                System.Nullable<bool> old_state = this._arrow_at_tail;
                System.Nullable<bool> new_state = this._arrow_at_tail = value;
                if (old_state != new_state) RaisePropertyChanged("arrow_at_tail");
            }
        }

        [System.ComponentModel.Category("Line")]
        [DisplayName("Color")]
        public Color line_color
        {
            get { return _line_color; }
            set
            {
                Color old_color = this._line_color;
                this._line_color = value;
                if (old_color != value) RaisePropertyChanged("line_color");
            }
        }

        /// <summary>
        /// Text colour is used for both text and line, and all three changes go through notifying
        /// setters.
        /// </summary>
        public override void ChangeTheme(Color text, Color back)
        {
            this.text_color = text;
            this.text_bk_color = back;
            this.line_color = text;
        }

        /// <summary>
        /// Appends arrow flags, line RGB, the show-units flag and the decimal-place count after all
        /// text fields.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            shObject.Write((bool)this._arrow_at_head);
            shObject.Write((bool)this._arrow_at_tail);
            shObject.Write(this._line_color.R);
            shObject.Write(this._line_color.G);
            shObject.Write(this._line_color.B);
            shObject.Write((bool)this._show_units);
            shObject.Write(this.num_decimal_places);

            return shObject;
        }

        /// <summary>
        /// Reads the extra fields after the text fields, in the order toSerialObject writes them.
        /// </summary>
        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);

            this._arrow_at_head = shObject.ReadBoolean();
            this._arrow_at_tail = shObject.ReadBoolean();
            this._line_color.R = shObject.ReadByte();
            this._line_color.G = shObject.ReadByte();
            this._line_color.B = shObject.ReadByte();
            this._show_units = shObject.ReadBoolean();
            this._num_decimal_places = shObject.ReadInt32();
        }

        /// <summary>
        /// Binary-stream reader with the same order as the hierarchical reader; the decimal count
        /// is read as a 32-bit integer.
        /// </summary>
        public override void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            base.fromSerialObject(reader, version, idToObjectMap);

            this._arrow_at_head = reader.ReadBoolean();
            this._arrow_at_tail = reader.ReadBoolean();
            this._line_color.R = reader.ReadByte();
            this._line_color.G = reader.ReadByte();
            this._line_color.B = reader.ReadByte();
            this._show_units = reader.ReadBoolean();
            this._num_decimal_places = reader.ReadInt32();
        }
    }
}
