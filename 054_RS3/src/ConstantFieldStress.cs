/*
 * Stores three principal stress magnitudes and the Sigma1 and Sigma3 directions for a
 * FieldStressSource, with defaults, copying, unit conversion, XML persistence and a check that the
 * two directions are perpendicular. The setters raise a change event only when the value really
 * changes. copyFrom, restoreDefaults and fromXML write the backing fields directly and raise no
 * events, while ConvertToUnit goes through the setters so listeners see the converted values. The
 * two orientation objects are created once in the constructor and afterwards only filled in place.
 */
using System.Xml.Linq;
using LORRAVIA;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using devDept.Geometry;

namespace RS3
{
    public class ConstantFieldStress : FieldStressSource
    {
        private double _sigma1;
        private double _sigma2;
        private double _sigma3;

        public ConstantFieldStress()
        {
            // Sigma1 starts at plunge 90 (straight down in trend/plunge terms) and Sigma3
            // horizontal at trend 90, so the two directions begin perpendicular.
            Sigma1Orientation = new LinearDirection();
            Sigma3Orientation = new LinearDirection();

            Sigma1Orientation.DegPlunge = 90;
            Sigma1Orientation.DegTrend = 0;
            Sigma3Orientation.DegPlunge = 0;
            Sigma3Orientation.DegTrend = 90;
        }

        public override void copyFrom(FieldStressSource other)
        {
            // Expects other to be a ConstantFieldStress; for any other type the as cast yields
            // null and the first field read throws NullReferenceException.
            var newOther = other as ConstantFieldStress;
            _sigma1 = newOther._sigma1;
            _sigma2 = newOther._sigma2;
            _sigma3 = newOther._sigma3;
            // Orientations are copied into the existing objects rather than replaced, so
            // references to Sigma1Orientation and Sigma3Orientation held elsewhere stay attached.
            Sigma1Orientation.copyFrom(newOther.Sigma1Orientation);
            Sigma3Orientation.copyFrom(newOther.Sigma3Orientation);
        }

        public override void restoreDefaults(Units units)
        {
            // All three magnitudes get the same value: 10 or .01, each passed through
            // convert_pressure, depending on UseLargeDefaults.
            if (units.UseLargeDefaults)
            {
                _sigma1 = units.convert_pressure(10, 1);
                _sigma2 = _sigma1;
                _sigma3 = _sigma1;
            }
            else
            {
                _sigma1 = units.convert_pressure(.01, 1);
                _sigma2 = _sigma1;
                _sigma3 = _sigma1;
            }
            // Sigma1 is reset to vector (0,0,1) and Sigma3 to (1,0,0); their dot product is 0, so
            // ValidateOrthogonality holds after a reset.
            Sigma1Orientation.X = 0;
            Sigma1Orientation.Y = 0;
            Sigma1Orientation.Z = 1;
            Sigma1Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
            Sigma3Orientation.X = 1;
            Sigma3Orientation.Y = 0;
            Sigma3Orientation.Z = 0;
            Sigma3Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Assigning through the properties rather than the fields raises change events for
            // each magnitude whose converted value differs.
            Sigma1 = Units.SpecialConversions(_sigma1, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            Sigma2 = Units.SpecialConversions(_sigma2, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            Sigma3 = Units.SpecialConversions(_sigma3, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        public double Sigma1
        {
            get { return _sigma1; }
            set
            {
                // Exact double comparison: any difference, however small, counts as a change and
                // is reported with its old and new values.
                if (_sigma1 != value)
                {
                    var oldvalue = _sigma1;
                    _sigma1 = value;
                    RaisePropertyChanged("Sigma1", oldvalue, value);
                }
            }
        }

        public double Sigma2
        {
            get { return _sigma2; }
            set
            {
                if (_sigma2 != value)
                {
                    var oldvalue = _sigma2;
                    _sigma2 = value;
                    RaisePropertyChanged("Sigma2", oldvalue, value);
                }
            }
        }

        public double Sigma3
        {
            get { return _sigma3; }
            set
            {
                if (_sigma3 != value)
                {
                    var oldvalue = _sigma3;
                    _sigma3 = value;
                    RaisePropertyChanged("Sigma3", oldvalue, value);
                }
            }
        }

        /// <summary>
        /// ExpandableObject lets the Xceed PropertyGrid expand the direction's own properties; the
        /// private setter keeps the instance fixed after construction.
        /// </summary>
        [ExpandableObject]
        public LinearDirection Sigma1Orientation { get; private set; }

        [ExpandableObject]
        public LinearDirection Sigma3Orientation { get; private set; }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Element names here must match those written by toXML, or saved values will not be
            // read back.
            _sigma1 = xElement.Item("Sigma1", _sigma1);
            _sigma2 = xElement.Item("Sigma2", _sigma2);
            _sigma3 = xElement.Item("Sigma3", _sigma3);
            Sigma1Orientation.fromXML(xElement.ObjectElement("Sigma1Orientation"), xDoc);
            Sigma3Orientation.fromXML(xElement.ObjectElement("Sigma3Orientation"), xDoc);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("Sigma1", _sigma1);
            xElement.Item("Sigma2", _sigma2);
            xElement.Item("Sigma3", _sigma3);
            xElement.Add(Sigma1Orientation.toXML(new XObjectElement("Sigma1Orientation", Sigma1Orientation.GetType()), xDoc));
            xElement.Add(Sigma3Orientation.toXML(new XObjectElement("Sigma3Orientation", Sigma3Orientation.GetType()), xDoc));
            return xElement;
        }

        public override bool ValidateOrthogonality()
        {
            Vector3D sigma3 = Sigma3Orientation.Vector;
            Vector3D sigma1 = Sigma1Orientation.Vector;
            // Components are copied into fresh Vector3D values and checked by AreOrthogonal with a
            // tolerance of 0.01, a different test from the dot-product bound GravityFieldStress
            // uses.
            var sigma3Vector3D = new Vector3D(sigma3.X, sigma3.Y, sigma3.Z);
            var sigma1Vector3D = new Vector3D(sigma1.X, sigma1.Y, sigma1.Z);

            return Vector3D.AreOrthogonal(sigma3Vector3D, sigma1Vector3D, 0.01);
        }
    }
}
