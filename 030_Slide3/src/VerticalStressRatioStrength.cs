/*
 * Holds the settings of the vertical stress ratio strength model: the ratio K, a minimum shear
 * strength and an optional maximum, on top of the base tension settings. It carries them through
 * cloning, defaults, XML, unit conversion and the property tree. The setters raise a change only
 * when the value differs. restoreDefaults and fromXML write the fields directly and raise nothing.
 * Saving and loading run the base first, so the tension keys come before the model's own. The same
 * name strings serve as change names, XML keys and tree node names.
 */
using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Strength proportional to the vertical effective stress: the shear strength is the vertical
    /// stress times the ratio, never below the minimum shear strength and, when the maximum is
    /// used, never above the maximum shear strength.
    /// </summary>
    public class VerticalStressRatioStrength : strength
    {
        /// <summary>
        /// The ratio K of the formula; unitless, with a shown range from zero up.
        /// </summary>
        private double _verticalStressRatio;
        private double _minShear;
        private bool _isMaxShear;
        /// <summary>
        /// This value is kept, saved and unit-converted even while _isMaxShear is false; only the
        /// tree hides it then.
        /// </summary>
        private double _maxShear;

        /// <summary>
        /// The fields start at zero and false here; only restoreDefaults sets the model's defaults.
        /// </summary>
        public VerticalStressRatioStrength(MaterialData m) : base(m) { }

        public override strength internal_clone(MaterialData m)
        {
            // Assigns through the properties, so the clone raises a change for each value that
            // differs from its zero or false start. The clone belongs to the material passed in,
            // not to this one's.
            return new VerticalStressRatioStrength(m)
            {
                isTensile = isTensile,
                TensileStrength = TensileStrength,
                VericalStressRatio = VericalStressRatio,
                MinShear = MinShear,
                isMaxShear = isMaxShear,
                MaxShear = MaxShear
            };
        }

        /// <summary>
        /// A ratio of 0.25 with no minimum and no maximum shear strength; the fields are set
        /// directly, so no change is raised.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            _verticalStressRatio = 0.25;
            _minShear = 0.0;
            _isMaxShear = false;
            _maxShear = 0.0;
        }

        #region Properties
        [DisplayName("Vertical Stress Ratio")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("Vertical Stress Ratio", "[0,inf)", Unit.UnitType.UNITLESS, "VericalStressRatio")]
        public double VericalStressRatio
        {
            get { return _verticalStressRatio; }
            set
            {
                // The name passed to RaisePropertyChanged must match the property name, the XML
                // key and the tree node name.
                if (_verticalStressRatio != value)
                {
                    double oldV = _verticalStressRatio;
                    _verticalStressRatio = value;
                    RaisePropertyChanged("VericalStressRatio", oldV, value);
                }
            }
        }

        [DisplayName("Minimum Shear Strength")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Minimum Shear Strength", "[0,inf)", Unit.UnitType.PRESSURE, "MinShear")]
        public double MinShear
        {
            get { return _minShear; }
            set
            {
                if (_minShear != value)
                {
                    double oldV = _minShear;
                    _minShear = value;
                    RaisePropertyChanged("MinShear", oldV, value);
                }
            }
        }

        [ResettingProperty]
        [DisplayProperty("Use Maximum Shear Strength", "isMaxShear")]
        public bool isMaxShear
        {
            get { return _isMaxShear; }
            set
            {
                if (_isMaxShear != value)
                {
                    bool oldV = _isMaxShear;
                    _isMaxShear = value;
                    RaisePropertyChanged("isMaxShear", oldV, value);
                }
            }
        }

        [DisplayName("Maximum Shear Strength")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Maximum Shear Strength", "[0,inf)", Unit.UnitType.PRESSURE, "MaxShear")]
        public double MaxShear
        {
            get { return _maxShear; }
            set
            {
                if (_maxShear != value)
                {
                    double oldV = _maxShear;
                    _maxShear = value;
                    RaisePropertyChanged("MaxShear", oldV, value);
                }
            }
        }
        #endregion Properties

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // This label picks this model when the file is loaded; the fields follow under keys
            // spelled like the properties.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.VERTICAL_STRESS_RATIO));
            xStrength.Item("VericalStressRatio", _verticalStressRatio);
            xStrength.Item("MinShear", _minShear);
            xStrength.Item("isMaxShear", _isMaxShear);
            xStrength.Item("MaxShear", _maxShear);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Each read passes the current field as its default, so a key absent from the file
            // leaves the value unchanged.
            _verticalStressRatio = xStrength.Item("VericalStressRatio", _verticalStressRatio);
            _minShear = xStrength.Item("MinShear", _minShear);
            _isMaxShear = xStrength.Item("isMaxShear", _isMaxShear);
            _maxShear = xStrength.Item("MaxShear", _maxShear);
        }

        /// <summary>
        /// The ratio is unitless; the two shear strength bounds are stresses.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Goes through the setters, unlike restoreDefaults and fromXML, so each converted
            // bound raises a change; the base has already converted the tensile strength.
            MinShear = Units.SpecialConversions(_minShear, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            MaxShear = Units.SpecialConversions(_maxShear, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        /// <summary>
        /// MaxShear is listed only while the maximum is used, so the tree is rebuilt when
        /// isMaxShear changes.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // Any other project type gets a tree with no nodes.
            if (proj is SlideProject)
            {
                int i = tree.AddNodeToRoot("Strength");
                tree.AddNodeAsChild(i, "VericalStressRatio");
                tree.AddNodeAsChild(i, "MinShear");
                tree.AddNodeAsChild(i, "isMaxShear");
                // The tension nodes are added here at the end because base.buildTree is not
                // called.
                if (isMaxShear)
                    tree.AddNodeAsChild(i, "MaxShear");
                tree.AddNodeAsChild(i, "isTensile");
                if (isTensile)
                    tree.AddNodeAsChild(i, "TensileStrength");
            }
            return tree;
        }

        public override string Formula
        {
            // Shows only the proportional part, K times the vertical effective stress; the bounds
            // are not in the formula text.
            get { return @"\tau = K \sigma'_{v}"; }
        }
    }
}
