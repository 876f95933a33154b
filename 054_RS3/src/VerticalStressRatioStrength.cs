/*
 * Models a shear strength proportional to effective vertical stress, τ = κσ'v, with a peak set and
 * a residual set, each holding a ratio, a minimum shear strength and optional maximum shear and
 * tensile strengths. Two flags decide whether the optional values are shown, and IsPlastic decides
 * whether the residual set appears at all; buildTree reads these flags on every call to lay out
 * the property tree. restoreDefaults, fromXML and ConvertToUnit write the backing fields directly,
 * while internal_clone and the public setters go through notifying properties. Unit conversion
 * changes the six strength values and leaves the two ratios as stored.
 */
using LORRAVIA;
using RFCCollections;

namespace RS3
{
    public class VerticalStressRatioStrength : MaterialStrength
    {
        /// <summary>
        /// The two flags only control which optional strengths buildTree shows; the values
        /// themselves are still saved and converted whether a flag is on or off.
        /// </summary>
        private bool _useMaxShearStrength;
        private bool _useTensileStrength;
        /// <summary>
        /// κ in the Formula for peak strength; for example, 0.4 with a σ'v of 100 kPa gives τ = 40
        /// kPa.
        /// </summary>
        private double _verticalStressRatio;
        private double _minShearStrength;
        private double _maxShearStrength;
        private double _peakTensileStrength;
        /// <summary>
        /// Residual counterpart of the ratio; the four residual fields appear in the tree only when
        /// IsPlastic is true.
        /// </summary>
        private double _verticalStressResidual;
        private double _minShearStrengthResidual;
        private double _maxShearStrengthResidual;
        private double _peakTensileStrengthResidual;

        public VerticalStressRatioStrength(MaterialData m) : base(m)
        {
        }
        /// <summary>
        /// Copies each value through its property setter in an object initializer, then calls clone
        /// on the new instance's UnsaturatedSoil with this instance's UnsaturatedSoil.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            var vsr = new VerticalStressRatioStrength(m)
            {
                UseMaxShearStrength = UseMaxShearStrength,
                UseTensileStrength = UseTensileStrength,
                VerticalStressRatio = VerticalStressRatio,
                MinShearStrength = MinShearStrength,
                MaxShearStrength = MaxShearStrength,
                PeakTensileStrength = PeakTensileStrength,
                VerticalStressResidual = VerticalStressResidual,
                MinShearStrengthResidual = MinShearStrengthResidual,
                MaxShearStrengthResidual = MaxShearStrengthResidual,
                PeakTensileStrengthResidual = PeakTensileStrengthResidual,
                UseSSR = UseSSR,
            };
            vsr.UnsaturatedSoil.clone(UnsaturatedSoil);
            return vsr;
        }
        /// <summary>
        /// Writes the fields directly rather than through the setters, so resetting raises no
        /// per-property notifications. The pressure-valued defaults go through
        /// units.convert_pressure, and both ratios default to 0.4.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            IsPlastic = false;
            _useMaxShearStrength = false;
            _useTensileStrength = false;
            _verticalStressRatio = 0.4;
            _minShearStrength = units.convert_pressure(0.01, 1);
            _maxShearStrength = units.convert_pressure(1e97, 1);
            _peakTensileStrength = units.convert_pressure(0, 1);
            _verticalStressResidual = 0.4;
            _minShearStrengthResidual = units.convert_pressure(0.01, 1);
            _maxShearStrengthResidual = units.convert_pressure(1e97, 1);
            _peakTensileStrengthResidual = units.convert_pressure(0, 1);
            UnsaturatedSoil.restoreDefaults(units);
        }
        /// <summary>
        /// Calls the base first, then writes every peak and residual value regardless of the flags,
        /// under the same names fromXML reads.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("UseMaxShearStrength", _useMaxShearStrength);
            xStrength.Item("UseTensileStrength", _useTensileStrength);
            xStrength.Item("VerticalStressRatio", _verticalStressRatio);
            xStrength.Item("MinShearStrength", _minShearStrength);
            xStrength.Item("MaxShearStrength", _maxShearStrength);
            xStrength.Item("PeakTensileStrength", _peakTensileStrength);
            xStrength.Item("VerticalStressResidual", _verticalStressResidual);
            xStrength.Item("MinShearStrengthResidual", _minShearStrengthResidual);
            xStrength.Item("MaxShearStrengthResidual", _maxShearStrengthResidual);
            xStrength.Item("PeakTensileStrengthResidual", _peakTensileStrengthResidual);
            return xStrength;
        }
        /// <summary>
        /// Each Item call receives the current field value as its default, so an entry missing from
        /// the XML leaves the value already held, such as one set by restoreDefaults.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _useMaxShearStrength = xStrength.Item("UseMaxShearStrength", _useMaxShearStrength);
            _useTensileStrength = xStrength.Item("UseTensileStrength", _useTensileStrength);
            _verticalStressRatio = xStrength.Item("VerticalStressRatio", _verticalStressRatio);
            _minShearStrength = xStrength.Item("MinShearStrength", _minShearStrength);
            _maxShearStrength = xStrength.Item("MaxShearStrength", _maxShearStrength);
            _peakTensileStrength = xStrength.Item("PeakTensileStrength", _peakTensileStrength);
            _verticalStressResidual = xStrength.Item("VerticalStressResidual", _verticalStressResidual);
            _minShearStrengthResidual = xStrength.Item("MinShearStrengthResidual", _minShearStrengthResidual);
            _maxShearStrengthResidual = xStrength.Item("MaxShearStrengthResidual", _maxShearStrengthResidual);
            _peakTensileStrengthResidual = xStrength.Item("PeakTensileStrengthResidual", _peakTensileStrengthResidual);
        }
        /// <summary>
        /// Converts only the six strength values through Units.SpecialConversions; the two stress
        /// ratios and both flags are unchanged by a unit switch. Fields are written directly, so no
        /// change notifications follow.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            _minShearStrength = Units.SpecialConversions(_minShearStrength, oldUnit, newUnit, Unit.UnitType.UNITLESS);
            _maxShearStrength = Units.SpecialConversions(_maxShearStrength, oldUnit, newUnit, Unit.UnitType.UNITLESS);
            _peakTensileStrength = Units.SpecialConversions(_peakTensileStrength, oldUnit, newUnit, Unit.UnitType.UNITLESS);
            _minShearStrengthResidual = Units.SpecialConversions(_minShearStrengthResidual, oldUnit, newUnit, Unit.UnitType.UNITLESS);
            _maxShearStrengthResidual = Units.SpecialConversions(_maxShearStrengthResidual, oldUnit, newUnit, Unit.UnitType.UNITLESS);
            _peakTensileStrengthResidual = Units.SpecialConversions(_peakTensileStrengthResidual, oldUnit, newUnit, Unit.UnitType.UNITLESS);
        }


        /// <summary>
        /// LaTeX for τ = κσ'v, with shear strength given as the ratio times the effective vertical
        /// stress.
        /// </summary>
        public override string Formula => @"\tau = \kappa\sigma'_{v}";


        /// <summary>
        /// When on, buildTree shows MaxShearStrength and, if IsPlastic is also on,
        /// MaxShearStrengthResidual.
        /// </summary>
        [DisplayProperty("Use Maximum Shear Strength", "UseMaxShearStrength"), ResettingProperty]
        public bool UseMaxShearStrength
        {
            get => _useMaxShearStrength;
            set
            {
                if (_useMaxShearStrength != value)
                {
                    var oldVal = _useMaxShearStrength;
                    _useMaxShearStrength = value;
                    RaisePropertyChanged("UseMaxShearStrength", oldVal, value);
                }
            }
        }

        /// <summary>
        /// When on, buildTree shows PeakTensileStrength and, if IsPlastic is also on,
        /// PeakTensileStrengthResidual.
        /// </summary>
        [DisplayProperty("Use Tensile Strength", "UseTensileStrength"), ResettingProperty]
        public bool UseTensileStrength
        {
            get => _useTensileStrength;
            set
            {
                if (_useTensileStrength != value)
                {
                    var oldVal = _useTensileStrength;
                    _useTensileStrength = value;
                    RaisePropertyChanged("UseTensileStrength", oldVal, value);
                }
            }
        }

        [DisplayProperty("Vertical Stress Ratio", "(0,inf)", Unit.UnitType.UNITLESS, "VerticalStressRatio")]
        public double VerticalStressRatio
        {
            get => _verticalStressRatio;
            set
            {
                if (_verticalStressRatio != value)
                {
                    var oldVal = _verticalStressRatio;
                    _verticalStressRatio = value;
                    RaisePropertyChanged("VerticalStressRatio", oldVal, value);
                }
            }
        }

        [DisplayProperty("Minimum Shear Strength", "(0,inf)", Unit.UnitType.UNITLESS, "MinShearStrength")]
        public double MinShearStrength
        {
            get => _minShearStrength;
            set
            {
                if (_minShearStrength != value)
                {
                    var oldVal = _minShearStrength;
                    _minShearStrength = value;
                    RaisePropertyChanged("MinShearStrength", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Declares the range [0,inf), which admits zero, unlike the (0,inf) declared for the
        /// ratios and minimum shear strengths.
        /// </summary>
        [DisplayProperty("Maximum Shear Strength", "[0,inf)", Unit.UnitType.UNITLESS, "MaxShearStrength")]
        public double MaxShearStrength
        {
            get => _maxShearStrength;
            set
            {
                if (_maxShearStrength != value)
                {
                    var oldVal = _maxShearStrength;
                    _maxShearStrength = value;
                    RaisePropertyChanged("MaxShearStrength", oldVal, value);
                }
            }
        }

        [DisplayProperty("Peak Tensile Strength", "[0,inf)", Unit.UnitType.UNITLESS, "PeakTensileStrength")]
        public double PeakTensileStrength
        {
            get => _peakTensileStrength;
            set
            {
                if (_peakTensileStrength != value)
                {
                    var oldVal = _peakTensileStrength;
                    _peakTensileStrength = value;
                    RaisePropertyChanged("PeakTensileStrength", oldVal, value);
                }
            }
        }

        [DisplayProperty("Residual Vertical Stress Ratio", "(0,inf)", Unit.UnitType.UNITLESS, "VerticalStressResidual")]
        public double VerticalStressResidual
        {
            get => _verticalStressResidual;
            set
            {
                if (_verticalStressResidual != value)
                {
                    var oldVal = _verticalStressResidual;
                    _verticalStressResidual = value;
                    RaisePropertyChanged("VerticalStressResidual", oldVal, value);
                }
            }
        }

        [DisplayProperty("Residual Minimum Shear Strength", "(0,inf)", Unit.UnitType.UNITLESS, "MinShearStrengthResidual")]
        public double MinShearStrengthResidual
        {
            get => _minShearStrengthResidual;
            set
            {
                if (_minShearStrengthResidual != value)
                {
                    var oldVal = _minShearStrengthResidual;
                    _minShearStrengthResidual = value;
                    RaisePropertyChanged("MinShearStrengthResidual", oldVal, value);
                }
            }
        }

        [DisplayProperty("Residual Maximum Shear Strength", "[0,inf)", Unit.UnitType.UNITLESS, "MaxShearStrengthResidual")]
        public double MaxShearStrengthResidual
        {
            get => _maxShearStrengthResidual;
            set
            {
                if (_maxShearStrengthResidual != value)
                {
                    var oldVal = _maxShearStrengthResidual;
                    _maxShearStrengthResidual = value;
                    RaisePropertyChanged("MaxShearStrengthResidual", oldVal, value);
                }
            }
        }

        [DisplayProperty("Residual Tensile Strength", "[0,inf)", Unit.UnitType.UNITLESS, "PeakTensileStrengthResidual")]
        public double PeakTensileStrengthResidual
        {
            get => _peakTensileStrengthResidual;
            set
            {
                if (_peakTensileStrengthResidual != value)
                {
                    var oldVal = _peakTensileStrengthResidual;
                    _peakTensileStrengthResidual = value;
                    RaisePropertyChanged("PeakTensileStrengthResidual", oldVal, value);
                }
            }
        }

        /// <summary>
        /// When proj is not an RS3Project, returns the newly constructed tree with no nodes added.
        /// Otherwise every node name must match a property name, except the Peak Strength and
        /// Residual Strength group labels. For example, with UseMaxShearStrength on,
        /// UseTensileStrength off and IsPlastic off, the root holds IsPlastic, both flags, and Peak
        /// Strength containing VerticalStressRatio, MinShearStrength and MaxShearStrength, followed
        /// by the unsaturated soil subtree.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var rs3Proj = proj as RS3Project;
            var tree = new RFCPropertyTree(this);

            if (rs3Proj is null) return tree;
            tree.AddNodeToRoot("IsPlastic");
            tree.AddNodeToRoot("UseMaxShearStrength");
            tree.AddNodeToRoot("UseTensileStrength");
            var peakStrengthsNodeIndex = tree.AddNodeToRoot("Peak Strength");
            tree.AddNodeAsChild(peakStrengthsNodeIndex, "VerticalStressRatio");
            tree.AddNodeAsChild(peakStrengthsNodeIndex, "MinShearStrength");
            if (UseMaxShearStrength)
            {
                tree.AddNodeAsChild(peakStrengthsNodeIndex, "MaxShearStrength");
            }
            if (UseTensileStrength)
            {
                tree.AddNodeAsChild(peakStrengthsNodeIndex, "PeakTensileStrength");
            }

            if (IsPlastic)
            {
                var residualStrengthsNodeIndex = tree.AddNodeToRoot("Residual Strength");
                tree.AddNodeAsChild(residualStrengthsNodeIndex, "VerticalStressResidual");
                tree.AddNodeAsChild(residualStrengthsNodeIndex, "MinShearStrengthResidual");

                if (UseMaxShearStrength)
                {
                    tree.AddNodeAsChild(residualStrengthsNodeIndex, "MaxShearStrengthResidual");
                }
                if (UseTensileStrength)
                {
                    tree.AddNodeAsChild(residualStrengthsNodeIndex, "PeakTensileStrengthResidual");
                }

                // UseSSR is offered only inside the residual group, and only when the project's
                // SRF setting is on and CanSSR returns true.
                if (rs3Proj.SSRSetting.SRF_is_on && CanSSR())
                {
                    tree.AddNodeAsChild(residualStrengthsNodeIndex, "UseSSR");
                }
            }

            // The unsaturated soil subtree is appended last whatever the flags, so every RS3
            // project gets it.
            tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            return tree;
        }
    }
}
