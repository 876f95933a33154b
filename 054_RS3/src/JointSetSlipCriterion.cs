/*
 * Abstract base for joint slip criteria, holding a dilation angle, a UseSSR flag and two joint
 * orientations: a linear one (trend and plunge) and a planar one (dip direction and dip).
 * SelectedDirectionType chooses which orientation GetSelectedJointOrientation returns. The setters
 * for the selector, the dilation angle and the flag raise change notifications only when the value
 * actually differs. toXML and fromXML use matching item and element names so they round-trip.
 * Subclasses supply clone and can extend the defaults, the XML methods and unit conversion.
 */
using LORRAVIA;
using System.Windows.Media.Media3D;

namespace RS3
{
    public abstract partial class JointSetSlipCriterion : PropertyChangedRaiser, IXMLConvertible
    {
        protected JointSetSlipCriterion() { }

        private LinearPlanarDirectionCombinedType _selectedDirectionType;
        public LinearPlanarDirectionCombinedType SelectedDirectionType
        {
            get { return _selectedDirectionType; }
            set
            {
                if (_selectedDirectionType != value)
                {
                    _selectedDirectionType = value;
                    RaisePropertyChanged("SelectedDirectionType");
                }
            }
        }
        /// <summary>
        /// Initialized so it is never null at construction, since restoreDefaults and toXML use it
        /// directly; replacing it through the setter raises no change notification.
        /// </summary>
        private LinearDirection _jointLinearOrientation = new LinearDirection();
        public LinearDirection JointLinearOrientation
        {
            get { return _jointLinearOrientation; }
            set { _jointLinearOrientation = value; }
        }

        /// <summary>
        /// Like the linear orientation, it is created up front and can be replaced without any
        /// notification.
        /// </summary>
        private PlanarDirection _jointPlanarOrientation = new PlanarDirection();
        public PlanarDirection JointPlanarOrientation
        {
            get { return _jointPlanarOrientation; }
            set { _jointPlanarOrientation = value; }
        }

        private double _dilationAngle;
        public double DilationAngle
        {
            get { return _dilationAngle; }
            set
            {
                if (_dilationAngle != value)
                {
                    double oldVal = _dilationAngle;
                    _dilationAngle = value;
                    RaisePropertyChanged("DilationAngle", oldVal, value);
                }
            }
        }

        private bool _useSSR;
        public bool UseSSR
        {
            get { return _useSSR; }
            set
            {
                if (_useSSR != value)
                {
                    bool oldVal = _useSSR;
                    _useSSR = value;
                    RaisePropertyChanged("UseSSR", oldVal, value);
                }
            }
        }


        public abstract JointSetSlipCriterion clone();

        /// <summary>
        /// Assigns through the properties, so DilationAngle and UseSSR raise notifications when
        /// they change, while both orientations are changed in place. SelectedDirectionType is left
        /// as it is.
        /// </summary>
        protected virtual void restoreDefaults(Units units)
        {
            DilationAngle = 0;

            JointLinearOrientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
            JointLinearOrientation.Trend = 0;
            JointLinearOrientation.Plunge = 0;

            JointPlanarOrientation.DirectionType = PlanarDirectionType.DIP_DIRECTION_AND_DIP;
            JointPlanarOrientation.Dip = 0;
            JointPlanarOrientation.DipDirection = 0;

            this.UseSSR = true;
        }

        /// <summary>
        /// In the trend/plunge case the linear direction's vector becomes the normal of a new
        /// PlanarDirection, so each call returns a fresh object. In the dip case the stored
        /// instance itself is returned, and edits to it change this criterion. Any other enum value
        /// gives null.
        /// </summary>
        public PlanarDirection GetSelectedJointOrientation()
        {
            switch (SelectedDirectionType)
            {
                case LinearPlanarDirectionCombinedType.LINEAR_DIRECTION_TREND_PLUNGE:
                    return new PlanarDirection() { NormalDirection = JointLinearOrientation.toVector() };
                case LinearPlanarDirectionCombinedType.DIP_DIRECTION_AND_DIP:
                    return JointPlanarOrientation;
                default:
                    return null;
            }
        }
        
        public virtual XObjectElement toXML(XObjectElement xJointSlip, XDocumentWithMetadata xDoc)
        {
            xJointSlip.Item("DilationAngle", _dilationAngle);
            xJointSlip.Item("UseSSR", _useSSR);

            // Stored as an int and cast back in fromXML.
            xJointSlip.Item("SelectedDirectionType", (int)_selectedDirectionType);

            // The linear orientation is written under the name "JointOrientation", and fromXML
            // looks for that same name.
            xJointSlip.Add(_jointLinearOrientation.toXML(new XObjectElement("JointOrientation", _jointLinearOrientation.GetType()), xDoc));
            xJointSlip.Add(_jointPlanarOrientation.toXML(new XObjectElement("JointPlanarOrientation", _jointPlanarOrientation.GetType()), xDoc));

            return xJointSlip;
        }

        /// <summary>
        /// Reads back what toXML writes; an item that is missing keeps the current value.
        /// </summary>
        public virtual void fromXML(XObjectElement xJointSlip, XDocumentWithMetadata xDoc)
        {
            // Writes the backing fields directly, so loading raises no change notifications.
            _dilationAngle = xJointSlip.Item("DilationAngle", _dilationAngle);
            _useSSR = xJointSlip.Item("UseSSR", _useSSR);

            // Casting the stored int back to the enum accepts any number; a value with no matching
            // case makes GetSelectedJointOrientation return null.
            _selectedDirectionType = (LinearPlanarDirectionCombinedType)xJointSlip.Item("SelectedDirectionType", (int)_selectedDirectionType);

            // If a child element is absent, that orientation keeps its current values.
            XObjectElement xLinear = xJointSlip.ObjectElement("JointOrientation");
            if (xLinear != null)
                _jointLinearOrientation.fromXML(xLinear, xDoc);
            XObjectElement xPlanar = xJointSlip.ObjectElement("JointPlanarOrientation");
            if (xPlanar != null)
                _jointPlanarOrientation.fromXML(xPlanar, xDoc);
        }

        /// <summary>
        /// Does nothing in the base; units-dependent subclasses override it.
        /// </summary>
        public virtual void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            
        }
    }
        
   
}
