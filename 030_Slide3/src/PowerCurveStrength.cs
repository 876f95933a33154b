/*
 * Holds the five parameters of a power-curve material strength and connects them to the shared
 * strength behaviour: cloning, defaults, change notification, XML round-tripping, unit conversion
 * and the property tree. Each property setter raises a change with the old and new values only
 * when the value actually differs. restoreDefaults and fromXML, by contrast, write the fields
 * directly and raise nothing. The property names serve as the XML item names, the display property
 * keys and the tree node names, so all of them must stay in step.
 */
using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Power curve strength: tau = a (sigma'n + b)^c + d, with a waviness angle added to the
    /// friction of the surface.
    /// </summary>
    public class PowerCurveStrength : strength
    {
        /// <summary>
        /// _b and _d hold stresses in the project's current units. _a and _c are unitless, and
        /// _waviness is an angle.
        /// </summary>
        private double _a;
        private double _b;
        private double _c;
        private double _d;
        private double _waviness;

        public PowerCurveStrength(MaterialData m) : base(m) { }

        public override strength internal_clone(MaterialData m)
        {
            // The initialiser goes through the property setters. On the new object, every
            // parameter that differs from its zero-initialised field therefore raises a change,
            // for example PC_a = 1 or PC_c = 1.
            return new PowerCurveStrength(m)
            {
                isTensile = isTensile,
                TensileStrength = TensileStrength,
                PC_a = PC_a,
                PC_b = PC_b,
                PC_c = PC_c,
                PC_d = PC_d,
                Waviness = Waviness
            };
        }

        /// <summary>
        /// a = 1, b = 0, c = 1, d = 0 (tau equal to the normal stress) and no waviness; the fields
        /// are set directly, so no change is raised.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            // The base defaults, which include the tensile settings, are restored before the five
            // fields are set.
            base.restoreDefaults(units);
            _a = 1.0;
            _b = 0.0;
            _c = 1.0;
            _d = 0.0;
            _waviness = 0.0;
        }

        #region Properties
        [DisplayName("a")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("a", "[0,inf)", Unit.UnitType.UNITLESS, "PC_a")]
        public double PC_a
        {
            get { return _a; }
            set
            {
                // The exact double comparison means assigning the same value raises no change. A
                // value that differs even in its last bit does raise one.
                if (_a != value)
                {
                    double oldV = _a;
                    _a = value;
                    RaisePropertyChanged("PC_a", oldV, value);
                }
            }
        }

        /// <summary>
        /// b is declared with PRESSURE units, which is why ConvertToUnit rescales it while a and c
        /// are left alone.
        /// </summary>
        [DisplayName("b")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("b", "[0,inf)", Unit.UnitType.PRESSURE, "PC_b")]
        public double PC_b
        {
            get { return _b; }
            set
            {
                if (_b != value)
                {
                    double oldV = _b;
                    _b = value;
                    RaisePropertyChanged("PC_b", oldV, value);
                }
            }
        }

        [DisplayName("c")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("c", "[0,inf)", Unit.UnitType.UNITLESS, "PC_c")]
        public double PC_c
        {
            get { return _c; }
            set
            {
                if (_c != value)
                {
                    double oldV = _c;
                    _c = value;
                    RaisePropertyChanged("PC_c", oldV, value);
                }
            }
        }

        [DisplayName("d")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("d", "[0,inf)", Unit.UnitType.PRESSURE, "PC_d")]
        public double PC_d
        {
            get { return _d; }
            set
            {
                if (_d != value)
                {
                    double oldV = _d;
                    _d = value;
                    RaisePropertyChanged("PC_d", oldV, value);
                }
            }
        }

        /// <summary>
        /// Unlike a to d, Waviness carries no StatisticalProperty attribute, and its range [0,90)
        /// excludes 90 itself.
        /// </summary>
        [DisplayName("Waviness")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Waviness", "[0,90)", Unit.UnitType.ANGLE, "Waviness")]
        public double Waviness
        {
            get { return _waviness; }
            set
            {
                if (_waviness != value)
                {
                    double oldV = _waviness;
                    _waviness = value;
                    RaisePropertyChanged("Waviness", oldV, value);
                }
            }
        }
        #endregion Properties

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // After the base items, the strength_type item records the file label of POWER_CURVE,
            // followed by the five parameters under their property names.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.POWER_CURVE));
            xStrength.Item("PC_a", _a);
            xStrength.Item("PC_b", _b);
            xStrength.Item("PC_c", _c);
            xStrength.Item("PC_d", _d);
            xStrength.Item("Waviness", _waviness);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Each item uses the field's current value as its fallback. A missing PC_a after
            // restoreDefaults therefore stays 1.0, and a missing Waviness stays 0.
            _a = xStrength.Item("PC_a", _a);
            _b = xStrength.Item("PC_b", _b);
            _c = xStrength.Item("PC_c", _c);
            _d = xStrength.Item("PC_d", _d);
            _waviness = xStrength.Item("Waviness", _waviness);
        }

        /// <summary>
        /// b and d are stresses; a, c and the waviness angle keep their values.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // The converted values are assigned through PC_b and PC_d, so a change is raised
            // whenever the new value differs.
            PC_b = Units.SpecialConversions(_b, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            PC_d = Units.SpecialConversions(_d, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // The tree gets its nodes only for a SlideProject. Any other project gets a tree
            // containing only this strength.
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (proj is SlideProject)
            {
                int i = tree.AddNodeToRoot("Strength");
                tree.AddNodeAsChild(i, "PC_a");
                tree.AddNodeAsChild(i, "PC_b");
                tree.AddNodeAsChild(i, "PC_c");
                tree.AddNodeAsChild(i, "PC_d");
                tree.AddNodeAsChild(i, "Waviness");
                tree.AddNodeAsChild(i, "isTensile");
                // The TensileStrength node appears only while isTensile is true, so it is added or
                // dropped whenever the tree is rebuilt.
                if (isTensile)
                    tree.AddNodeAsChild(i, "TensileStrength");
            }
            return tree;
        }

        public override string Formula
        {
            // The formula is returned as a LaTeX string, with the a, b, c and d in it being the
            // PC_ properties above.
            get { return @"\tau = a\left(\sigma'_{n} + b\right)^{c} + d"; }
        }
    }
}
