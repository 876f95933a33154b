/*
 * Holds the state of one axis of a displacement: whether the axis is free or has a prescribed
 * displacement, and the displacement value. Changes made through the properties raise change
 * notifications, and IsFree is a view over the axis type, so bindings to either one stay in step.
 * Instances are copied with GetCopy and read from and written to XML, and Restrain pins the axis
 * to a zero displacement.
 */
namespace LORRAVIA
{
    public class DimensionDisplacement : PropertyChangedRaiser, IXMLConvertible
    {
        private DisplacementAxisType displacement_axis_type_;
        private double _displacement;

        public DimensionDisplacement(double d)
        {
            Displacement = d;
            displacement_axis_type = DisplacementAxisType.FREE;
        }

        /// <summary>
        /// Unlike the single-value constructor, this one writes the value field directly rather
        /// than going through the Displacement setter.
        /// </summary>
        public DimensionDisplacement(DisplacementAxisType f, double d)
        {
            displacement_axis_type = f;
            _displacement = d;
        }

        public DimensionDisplacement GetCopy()
        {
            return new DimensionDisplacement(displacement_axis_type, _displacement);
        }

        public static DimensionDisplacement GetFree()
        {
            return new DimensionDisplacement(DisplacementAxisType.FREE, 0);
        }

        /// <summary>
        /// The current values are passed as fallbacks for each item. The axis type goes through its
        /// property, so a change raises notifications, while the value is written to the field
        /// without a notification.
        /// </summary>
        public void fromXML(XObjectElement xDimensionDisplacement, XDocumentWithMetadata xDoc)
        {
            displacement_axis_type = xDimensionDisplacement.Item<DisplacementAxisType>("displacement_axis_type", displacement_axis_type);
            _displacement = xDimensionDisplacement.Item("Displacement", _displacement);
        }

        public XObjectElement toXML(XObjectElement xDimensionDisplacement, XDocumentWithMetadata xDoc)
        {
            xDimensionDisplacement.Item<DisplacementAxisType>("displacement_axis_type", displacement_axis_type);
            xDimensionDisplacement.Item("Displacement", Displacement);
            return xDimensionDisplacement;
        }

        public bool IsFree
        {
            set
            {
                if (value)
                {
                    this.displacement_axis_type = DisplacementAxisType.FREE;
                }
                else
                {
                    this.displacement_axis_type = DisplacementAxisType.DISPLACEMENT;
                }
            }
            get
            {
                return this.displacement_axis_type == DisplacementAxisType.FREE;
            }
        }

        public DisplacementAxisType displacement_axis_type
        {
            get
            {
                return displacement_axis_type_;

            }
            set
            {
                // Notifications fire only on an actual change. IsFree is announced as well because
                // its getter is derived from this field.
                if (value != displacement_axis_type_)
                {
                    displacement_axis_type_ = value;
                    RaisePropertyChanged("IsFree");
                    RaisePropertyChanged(nameof(displacement_axis_type));
                }
            }
        }

        public double Displacement
        {
            get
            {
                return _displacement;
            }
            set
            {
                if (value != _displacement)
                {
                    double old = _displacement;
                    _displacement = value;
                    RaisePropertyChanged(nameof(Displacement), old, value);
                }
            }
        }

        /// <summary>
        /// Setting IsFree to false switches the axis to DISPLACEMENT, and the zero value then fixes
        /// it in place. The Displacement setter raises a notification only if the value was not
        /// already 0.
        /// </summary>
        public void Restrain()
        {
            IsFree = false;
            this.Displacement = 0;
        }
    }
}
