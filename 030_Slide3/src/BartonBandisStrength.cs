/*
 * Holds the three Barton-Bandis parameters on top of the base strength's tensile settings. It
 * saves and loads them under the strength element after the base class's items, converts JCS when
 * the unit system changes, and lists them in the property tree for Slide projects. The setters
 * raise a change with the old and new value, while restoreDefaults and fromXML write the fields
 * directly and raise nothing.
 */
using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Barton-Bandis strength of a rock joint: the joint roughness coefficient JRC, the joint wall
    /// compressive strength JCS and the residual friction angle phir.
    /// </summary>
    public class BartonBandisStrength : strength
    {
        /// <summary>
        /// Backing fields for Jrc, Jcs and Phir; JCS is held in the current pressure unit.
        /// </summary>
        private double _jrc;
        private double _jcs;
        private double _phir;

        public BartonBandisStrength(MaterialData m) : base(m) { }

        /// <summary>
        /// Copies through the property setters of the new object, so the tensile settings and all
        /// three parameters carry over to a strength owned by m.
        /// </summary>
        public override strength internal_clone(MaterialData m)
        {
            return new BartonBandisStrength(m)
            {
                isTensile = isTensile,
                TensileStrength = TensileStrength,
                Jrc = Jrc,
                Jcs = Jcs,
                Phir = Phir
            };
        }

        /// <summary>
        /// JRC 5, JCS 100 MPa (in the project's units) and phir 30; the fields are set directly,
        /// so no change is raised.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            _jrc = 5.0;
            _jcs = units.convert_pressure(100, 4);
            _phir = 30.0;
        }

        #region Properties
        /// <summary>
        /// The string passed to RaisePropertyChanged and the tree node name must both match the
        /// property name "Jrc".
        /// </summary>
        [DisplayName("JRC")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("JRC", "[0,inf)", Unit.UnitType.UNITLESS, "Jrc")]
        public double Jrc
        {
            get { return _jrc; }
            set
            {
                // Assigning the current value raises nothing; only a real change reaches
                // RaisePropertyChanged.
                if (_jrc != value)
                {
                    double oldV = _jrc;
                    _jrc = value;
                    RaisePropertyChanged("Jrc", oldV, value);
                }
            }
        }

        /// <summary>
        /// Zero is excluded from the range because the formula takes log10 of JCS over the normal
        /// stress.
        /// </summary>
        [DisplayName("JCS")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("JCS", "(0,inf)", Unit.UnitType.PRESSURE, "Jcs")]
        public double Jcs
        {
            get { return _jcs; }
            set
            {
                if (_jcs != value)
                {
                    double oldV = _jcs;
                    _jcs = value;
                    RaisePropertyChanged("Jcs", oldV, value);
                }
            }
        }

        [DisplayName("Phir")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("Phir", "[0,90)", Unit.UnitType.ANGLE, "Phir")]
        public double Phir
        {
            get { return _phir; }
            set
            {
                if (_phir != value)
                {
                    double oldV = _phir;
                    _phir = value;
                    RaisePropertyChanged("Phir", oldV, value);
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Base items first, then a type label so the file records which strength this is, then the
        /// raw field values.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.BARTON_BANDIS));
            xStrength.Item("Jrc", _jrc);
            xStrength.Item("Jcs", _jcs);
            xStrength.Item("Phir", _phir);
            return xStrength;
        }

        /// <summary>
        /// Sets the fields directly, so loading raises no change; missing keys keep the current
        /// values.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _jrc = xStrength.Item("Jrc", _jrc);
            _jcs = xStrength.Item("Jcs", _jcs);
            _phir = xStrength.Item("Phir", _phir);
        }

        /// <summary>
        /// Only JCS is a stress; JRC is unitless and phir an angle.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Goes through the setter, so unlike loading this raises a change for Jcs.
            Jcs = Units.SpecialConversions(_jcs, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // Other project types get a tree with no Strength node. TensileStrength is listed only
            // if isTensile is true when the tree is built.
            if (proj is SlideProject)
            {
                int i = tree.AddNodeToRoot("Strength");
                tree.AddNodeAsChild(i, "Jrc");
                tree.AddNodeAsChild(i, "Jcs");
                tree.AddNodeAsChild(i, "Phir");
                tree.AddNodeAsChild(i, "isTensile");
                if (isTensile)
                    tree.AddNodeAsChild(i, "TensileStrength");
            }
            return tree;
        }

        /// <summary>
        /// Worked example with JRC 5, JCS 100 and a normal stress of 1 in the same unit, phir 30:
        /// log10(100) = 2, so the angle is 30 + 10 = 40 degrees, and tau = 1 × tan 40° ≈ 0.84.
        /// </summary>
        public override string Formula
        {
            get { return @"\tau = \sigma'_{n} \tan\left(\phi_{r} + JRC \log_{10}\left(\frac{JCS}{\sigma'_{n}}\right)\right)"; }
        }
    }
}
