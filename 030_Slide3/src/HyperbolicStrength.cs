/*
 * Stores the two parameters of the hyperbolic shear strength model, initial cohesion and final
 * friction angle, on top of the tensile settings kept by the strength base class. Edits made
 * through the properties raise change events carrying old and new values, while restoreDefaults
 * and fromXML write the fields directly. toXML, fromXML, ConvertToUnit and restoreDefaults each
 * call the base method first and then handle the two parameters.
 */
using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Hyperbolic strength: the envelope starts at the initial cohesion and bends towards the
    /// final friction angle as the normal stress grows.
    /// </summary>
    public class HyperbolicStrength : strength
    {
        /// <summary>
        /// Initial cohesion c_i, in the project's pressure unit; ConvertToUnit keeps it in step
        /// when the units change.
        /// </summary>
        private double _cohesion;
        /// <summary>
        /// Final friction angle; it is an angle, not a stress, so a change of units leaves it as it
        /// is.
        /// </summary>
        private double _phi;

        public HyperbolicStrength(MaterialData m) : base(m) { }

        public override strength internal_clone(MaterialData m)
        {
            // The copy is owned by m, and its tensile settings and both parameters are copied by
            // value, so later edits to either model don't reach the other.
            return new HyperbolicStrength(m)
            {
                isTensile = isTensile,
                TensileStrength = TensileStrength,
                Cohesion = Cohesion,
                Phi = Phi
            };
        }

        /// <summary>
        /// A cohesion of 0.001 MPa (in the project's units) and a friction angle of 35, as for
        /// Mohr-Coulomb; the fields are set directly, so no change is raised.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            _cohesion = units.convert_pressure(0.001, 4);
            _phi = 35.0;
        }

        #region Properties
        [DisplayName("Cohesion")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion")]
        public double Cohesion
        {
            get { return _cohesion; }
            set
            {
                // Assigning the value already held raises no change.
                if (_cohesion != value)
                {
                    double oldV = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged("Cohesion", oldV, value);
                }
            }
        }

        [DisplayName("Phi")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("Phi", "[0,90)", Unit.UnitType.ANGLE, "Phi")]
        public double Phi
        {
            get { return _phi; }
            set
            {
                if (_phi != value)
                {
                    double oldV = _phi;
                    _phi = value;
                    RaisePropertyChanged("Phi", oldV, value);
                }
            }
        }
        #endregion Properties

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // This label marks the element as the hyperbolic model; when reading, MaterialData
            // picks the model by its own StrengthType item.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.HYPERBOLIC));
            xStrength.Item("Cohesion", _cohesion);
            xStrength.Item("Phi", _phi);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // A missing item keeps the current value, and the field is set directly, so reading a
            // file raises no change.
            _cohesion = xStrength.Item("Cohesion", _cohesion);
            _phi = xStrength.Item("Phi", _phi);
        }

        /// <summary>
        /// Only the cohesion is a stress.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // This goes through the setter, so a change is raised when the converted value
            // differs; Phi is not converted.
            Cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // For other kinds of project, no nodes are added here.
            if (proj is SlideProject)
            {
                int i = tree.AddNodeToRoot("Strength");
                tree.AddNodeAsChild(i, "Cohesion");
                tree.AddNodeAsChild(i, "Phi");
                tree.AddNodeAsChild(i, "isTensile");
                // TensileStrength is listed only while the model takes tension.
                if (isTensile)
                    tree.AddNodeAsChild(i, "TensileStrength");
            }
            return tree;
        }

        public override string Formula
        {
            // At σ'n = 0 this gives c_i. For example, with c_i = 10, φ_f = 45° (tan = 1) and σ'n =
            // 10, it gives τ = 10 + 10 / (1 + 10/10) = 15.
            get { return @"\tau = c_{i} + \frac{\sigma'_{n}}{\frac{1}{\tan\phi_{f}} + \frac{\sigma'_{n}}{c_{i}}}"; }
        }
    }
}
