/*
 * Scene-graph node for temporary preview geometry that carries display overrides on top of
 * PrimitiveGeomNode: whether to use the entity's own colour, a transparency value and a custom
 * line weight. Both constructors take the colour from the entity and store the flags and values as
 * given. Each property calls RaisePropertyChanged with its own name only when its value actually
 * changes.
 */
using System.Drawing;
using LORRAVIA.DataModel;

namespace LORRAVIA
{
    /// <summary>
    /// A node used to display temporary graphic previews in the 3D graph.
    /// </summary>
    public class PreviewGeometryNode : PrimitiveGeomNode, IAmRequiredImmediately
    {
        /// <summary>
        /// These are the defaults for the constructors' optional parameters.
        /// </summary>
        public const double DEFAULT_LINE_WEIGHT = 2.0;
        public const double DEFAULT_TRANSPARENCY = 0.15;


        /// <summary>
        /// This constructor takes no label, and initializeLater is handed to the base. The entity's
        /// Color value is copied now, so later colour changes on the entity do not reach
        /// InputColour.
        /// </summary>
        public PreviewGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity cleanEnt, CAD3DGraph graph, bool initializeLater, bool useInputColour, bool useInputTransparency = false, double inputTransparency = DEFAULT_TRANSPARENCY, bool useCustomLineWeight = false, double customLineWeight = DEFAULT_LINE_WEIGHT)
            : base(uid, name, null, cleanEnt, graph, false, initializeLater, null)
        {
            this._useInputColour = useInputColour;
            this._inputColour = cleanEnt.Color;
            this._useInputTransparency = useInputTransparency;
            this._InputTransparency = inputTransparency;
            this._useCustomLineWeight = useCustomLineWeight;
            this._CustomLineWeight = customLineWeight;
        }

        /// <summary>
        /// Same as the constructor above, but also passes a LabelModel to the base; the default
        /// creator in PreviewTemporaryGeometryAction uses this form.
        /// </summary>
        public PreviewGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool initializeLater, bool useInputColour, bool useInputTransparency = false, double inputTransparency = DEFAULT_TRANSPARENCY, bool useCustomLineWeight = false, double customLineWeight = DEFAULT_LINE_WEIGHT)
            : base(uid, name, null, cleanEnt, label, graph, false, initializeLater, null, null, null)
        {
            this._useInputColour = useInputColour;
            this._inputColour = cleanEnt.Color;
            this._useInputTransparency = useInputTransparency;
            this._InputTransparency = inputTransparency;
            this._useCustomLineWeight = useCustomLineWeight;
            this._CustomLineWeight = customLineWeight;
        }

        private bool _useInputColour;
        /// <summary>
        /// The Use* flags, the line weight and the transparency all have protected setters, so
        /// outside code fixes them only through the constructor.
        /// </summary>
        public bool UseInputColour
        {
            get { return _useInputColour; }
            protected set
            {
                if (_useInputColour != value)
                {
                    _useInputColour = value;
                    RaisePropertyChanged("UseInputColour");
                }
            }
        }

        private Color _inputColour;
        /// <summary>
        /// InputColour has a public setter, which lets PreviewTemporaryGeometryAction give a reused
        /// node the colour of a new entity.
        /// </summary>
        public Color InputColour
        {
            get { return _inputColour; }
            set
            {
                if (_inputColour != value)
                {
                    _inputColour = value;
                    RaisePropertyChanged("InputColour");
                }
            }
        }

        private bool _useCustomLineWeight;
        public bool UseCustomLineWeight
        {
            get { return _useCustomLineWeight; }
            protected set
            {
                if (_useCustomLineWeight != value)
                {
                    _useCustomLineWeight = value;
                    RaisePropertyChanged("UseCustomLineWeight");
                }
            }
        }

        /// <summary>
        /// Defaults to DEFAULT_LINE_WEIGHT (2.0); both constructors overwrite it with the
        /// customLineWeight argument.
        /// </summary>
        private double _CustomLineWeight = DEFAULT_LINE_WEIGHT;
        public double CustomLineWeight
        {
            get { return _CustomLineWeight; }
            protected set
            {
                if (_CustomLineWeight != value)
                {
                    _CustomLineWeight = value;
                    RaisePropertyChanged("CustomLineWeight");
                }
            }
        }

        private bool _useInputTransparency;
        public bool UseInputTransparency
        {
            get { return _useInputTransparency; }
            protected set
            {
                if (_useInputTransparency != value)
                {
                    _useInputTransparency = value;
                    RaisePropertyChanged("UseInputTransparency");
                }
            }
        }

        /// <summary>
        /// Both constructors overwrite this initializer with inputTransparency, which is
        /// DEFAULT_TRANSPARENCY (0.15) unless given.
        /// </summary>
        private double _InputTransparency = 100.0;
        public double InputTransparency
        {
            get { return _InputTransparency; }
            protected set
            {
                if (_InputTransparency != value)
                {
                    _InputTransparency = value;
                    RaisePropertyChanged("InputTransparency");
                }
            }
        }
    }
}
