/*
 * Holds the parameters of a plastic soil strength model with an optional vertical cap: eleven
 * values, each with a backing field and a property that raises change events. restoreDefaults
 * seeds the fields without events. toXML and fromXML write and read them after the base entries
 * under matching keys, and ConvertToUnit rescales the pressure and angle values. buildTree lists
 * the inputs for an RS3 project, adding the cap pressure only for a vertical cap and the constant
 * volume friction angle only for one dilation option; the Cap and DilationOption setters notify
 * those dependent names too.
 */
using LORRAVIA;

namespace RS3
{
    public class DoubleYieldStrength : MaterialStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// The constructor only passes the material data to the base. The fields here stay at 0 or
        /// their enum zero value until restoreDefaults, fromXML or the clone initializer sets them.
        /// </summary>
        public DoubleYieldStrength(MaterialData m) : base(m) { }

        #region Model Properties

        /// <summary>
        /// VERTICAL is the member that buildTree checks before showing the cap pressure. This cap
        /// has a single parameter, CapPressureNormallyConsolidated.
        /// </summary>
        public enum CapTypeDoubleYield
        {
            [DescriptionWithFileLabel("None", "None")] NONE,
            [DescriptionWithFileLabel("Vertical", "Vertical")] VERTICAL
        };

        private CapTypeDoubleYield _cap;
        /// <summary>
        /// Stored, saved and converted whatever the cap type, so switching the cap back to VERTICAL
        /// brings back the value entered before.
        /// </summary>
        private double _capPressureNormallyConsolidated;
        private double _frictionAngleFailure;
        private double _cohesion;
        private double _failureRatio;
        private double _frictionAngleNormallyConsolidated;
        private double _beta;
        private double _tensileStrength;
        private double _dilationAngle;
        private eDilationOption _dilationOption;
        private double _constantVolumeFrictionAngle;


        #endregion

        #region Clone/Defaults
        /// <summary>
        /// Copies through the public setters, so the clone raises a change event for each property
        /// whose value differs from the one it starts with.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m )
        {
            var clone = new DoubleYieldStrength(m)
            {
                Cap = Cap,
                CapPressureNormallyConsolidated = CapPressureNormallyConsolidated,
                FrictionAngleFailure = FrictionAngleFailure,
                Cohesion = Cohesion,
                FailureRatio = FailureRatio,
                FrictionAngleNormallyConsolidated = FrictionAngleNormallyConsolidated,
                Beta = Beta,
                TensileStrength = TensileStrength,
                DilationAngle = DilationAngle,
                DilationOption = DilationOption,
                ConstantVolumeFrictionAngle = ConstantVolumeFrictionAngle
            };
            // The unsaturated-soil settings are copied into the clone's own instance after
            // construction instead of sharing the source's object.
            clone.UnsaturatedSoil.clone(UnsaturatedSoil);
            return clone;
        }

        /// <summary>
        /// Assigns the fields directly, so no change events fire. IsPlastic is turned off as part
        /// of the reset.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            IsPlastic = false;
            _cap = CapTypeDoubleYield.NONE;
            _capPressureNormallyConsolidated = 1;
            _frictionAngleFailure = 30;
            // The cohesion and tensile strength defaults are converted into the current pressure
            // unit; the angles and unitless values are written as plain numbers.
            _cohesion = units.convert_pressure(10, 1);
            _failureRatio = 0.9;
            _frictionAngleNormallyConsolidated = 2;
            _beta = 1;
            _tensileStrength = units.convert_pressure(10, 1);
            _dilationAngle = 5;
            _dilationOption = eDilationOption.DILATION_ONLY;
            _constantVolumeFrictionAngle = 25;
            // Resets the nested unsaturated-soil settings with the same units object.
            UnsaturatedSoil.restoreDefaults(units);
        }
        #endregion

        #region XML
        /// <summary>
        /// Base entries are written first and the base return value is ignored. The keys must match
        /// fromXML exactly, and the dilation key must keep its current spelling on both sides, or
        /// saved values are not read back.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            _ = base.toXML(xStrength, xDoc);

            xStrength.Item("Cap", _cap);
            xStrength.Item("CapPressureNC", _capPressureNormallyConsolidated);
            xStrength.Item("FrictionAngleFailure", _frictionAngleFailure);
            xStrength.Item("Cohesion", _cohesion);
            xStrength.Item("FailureRatio", _failureRatio);
            xStrength.Item("FrictionAngleNormallyConsolidated", _frictionAngleNormallyConsolidated);
            xStrength.Item("Beta", _beta);
            xStrength.Item("TensileStrength", _tensileStrength);
            xStrength.Item("DilationAnlge", _dilationAngle);
            xStrength.Item("DilationOption", _dilationOption);
            xStrength.Item("ConstantVolumeFrictionAngle", _constantVolumeFrictionAngle);
            return xStrength;
        }

        /// <summary>
        /// Reads the base entries, then each field under the key toXML wrote, passing the field's
        /// current value with the key. Assigning the fields directly means no events fire and the
        /// declared ranges are not checked on load.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // The generic overload reads the two enum fields back as their enum types.
            _cap = xStrength.Item<CapTypeDoubleYield>("Cap", _cap);
            _capPressureNormallyConsolidated = xStrength.Item("CapPressureNC", _capPressureNormallyConsolidated);
            _frictionAngleFailure = xStrength.Item("FrictionAngleFailure", _frictionAngleFailure);
            _cohesion = xStrength.Item("Cohesion", _cohesion);
            _failureRatio = xStrength.Item("FailureRatio", _failureRatio);
            _frictionAngleNormallyConsolidated = xStrength.Item("FrictionAngleNormallyConsolidated", _frictionAngleNormallyConsolidated);
            _beta = xStrength.Item("Beta", _beta);
            _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
            _dilationAngle = xStrength.Item("DilationAnlge", _dilationAngle);
            _dilationOption = xStrength.Item<eDilationOption>("DilationOption", _dilationOption);
            _constantVolumeFrictionAngle = xStrength.Item("ConstantVolumeFrictionAngle", _constantVolumeFrictionAngle);
        }
        #endregion

        #region Unit Conversions
        /// <summary>
        /// Rescales the three pressure fields and the four angle fields and writes them directly,
        /// without events. FailureRatio and Beta are unitless, and Cap and DilationOption carry no
        /// unit, so they are skipped.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            _capPressureNormallyConsolidated = Units.SpecialConversions(_capPressureNormallyConsolidated, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _frictionAngleFailure = Units.SpecialConversions(_frictionAngleFailure, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _frictionAngleNormallyConsolidated = Units.SpecialConversions(_frictionAngleNormallyConsolidated, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _tensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _dilationAngle = Units.SpecialConversions(_dilationAngle, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            _constantVolumeFrictionAngle = Units.SpecialConversions(_constantVolumeFrictionAngle, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
        }
        #endregion

        #region Properties

        [DisplayProperty("Cap", "Cap"), ResettingProperty, ComboProperty(typeof(CapTypeDoubleYield))]
        public CapTypeDoubleYield Cap
        {
            get => _cap;
            set {
                if (_cap != value) {
                    var old = _cap;
                    _cap = value;
                    RaisePropertyChanged(nameof(Cap), old, value);
                    // CapPressureNormallyConsolidated is notified with the old and new cap as its
                    // values, because its visibility in buildTree depends on the cap; its own
                    // value is unchanged.
                    RaisePropertyChanged(nameof(CapPressureNormallyConsolidated), old, value);
                }
            }
        }

        [DisplayProperty("Normally Consolidated Cap Pressure", "[0,inf)", Unit.UnitType.PRESSURE, "CapPressureNormallyConsolidated")]
        public double CapPressureNormallyConsolidated
        {
            get => _capPressureNormallyConsolidated;
            set
            {
                // The exact equality test skips the event only when the new value is identical to
                // the stored one.
                if (_capPressureNormallyConsolidated != value)
                {
                    var old = _capPressureNormallyConsolidated;
                    _capPressureNormallyConsolidated = value;
                    RaisePropertyChanged(nameof(CapPressureNormallyConsolidated), old, value);
                }
            }
        }

        [DisplayProperty("Friction Angle - Failure", "[0,inf)", Unit.UnitType.ANGLE, "FrictionAngleFailure")]
        public double FrictionAngleFailure
        {
            get => _frictionAngleFailure;
            set
            {
                if (_frictionAngleFailure != value)
                {
                    var old = _frictionAngleFailure;
                    _frictionAngleFailure = value;
                    RaisePropertyChanged(nameof(FrictionAngleFailure), old, value);
                }
            }
        }

        [DisplayProperty("Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion")]
        public double Cohesion
        {
            get => _cohesion;
            set
            {
                if (_cohesion != value)
                {
                    var old = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged(nameof(Cohesion), old, value);
                }
            }
        }

        /// <summary>
        /// Declared with the closed range [0,1], unlike the open-ended ranges of the other inputs;
        /// the setter stores any value it is given.
        /// </summary>
        [DisplayProperty("Failure Ratio", "[0,1]", Unit.UnitType.UNITLESS, "FailureRatio")]
        public double FailureRatio
        {
            get => _failureRatio;
            set
            {
                if (_failureRatio != value)
                {
                    var old = _failureRatio;
                    _failureRatio = value;
                    RaisePropertyChanged(nameof(FailureRatio), old, value);
                }
            }
        }

        [DisplayProperty("Friction Angle - Normally Consolidated", "[0,inf)", Unit.UnitType.ANGLE, "FrictionAngleNormallyConsolidated")]
        public double FrictionAngleNormallyConsolidated
        {
            get => _frictionAngleNormallyConsolidated;
            set
            {
                if (_frictionAngleNormallyConsolidated != value)
                {
                    var old = _frictionAngleNormallyConsolidated;
                    _frictionAngleNormallyConsolidated = value;
                    RaisePropertyChanged(nameof(FrictionAngleNormallyConsolidated), old, value);
                }
            }
        }

        [DisplayProperty("Beta (Shear Calibration Factor)", "[0,inf)", Unit.UnitType.UNITLESS, "Beta")]
        public double Beta
        {
            get => _beta;
            set
            {
                if (_beta != value)
                {
                    var old = _beta;
                    _beta = value;
                    RaisePropertyChanged(nameof(Beta), old, value);
                }
            }
        }

        [DisplayProperty("Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrength")]
        public double TensileStrength
        {
            get => _tensileStrength;
            set
            {
                if (_tensileStrength != value)
                {
                    var old = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged(nameof(TensileStrength), old, value);
                }
            }
        }

        /// <summary>
        /// The declared upper bound follows FrictionAngleFailure (5 against 30 with the defaults),
        /// but the setter does not check it.
        /// </summary>
        [DisplayProperty("Dilation Angle", "[0,FrictionAngleFailure]", Unit.UnitType.ANGLE, "DilationAngle")]
        public double DilationAngle
        {
            get => _dilationAngle;
            set
            {
                if (_dilationAngle != value)
                {
                    var old = _dilationAngle;
                    _dilationAngle = value;
                    RaisePropertyChanged(nameof(DilationAngle), old, value);
                }
            }
        }

        [DisplayProperty("Dilation Option", "DilationOption"), ResettingProperty, ComboProperty(typeof(eDilationOption))]
        public eDilationOption DilationOption
        {
            get => _dilationOption;
            set
            {
                if (_dilationOption != value)
                {
                    var old = _dilationOption;
                    _dilationOption = value;
                    RaisePropertyChanged(nameof(DilationOption), old, value);
                    // ConstantVolumeFrictionAngle is notified as well, because buildTree shows it
                    // only under COMBINE_WITH_VOLUME_FRICTION_ANGLE.
                    RaisePropertyChanged(nameof(ConstantVolumeFrictionAngle), old, value);
                }
            }
        }

        /// <summary>
        /// Kept and saved under every dilation option, though shown only for one of them; its
        /// declared bound is FrictionAngleFailure.
        /// </summary>
        [DisplayProperty("Constant Volume Friction Angle", "[0,FrictionAngleFailure]", Unit.UnitType.ANGLE, "ConstantVolumeFrictionAngle")]
        public double ConstantVolumeFrictionAngle
        {
            get => _constantVolumeFrictionAngle;
            set
            {
                if (_constantVolumeFrictionAngle != value)
                {
                    var old = _constantVolumeFrictionAngle;
                    _constantVolumeFrictionAngle = value;
                    RaisePropertyChanged(nameof(ConstantVolumeFrictionAngle), old, value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Lists the inputs in display order for an RS3 project; any other project, or null, gets
        /// an empty root. For example, with a VERTICAL cap and DILATION_ONLY, the list runs Cap,
        /// CapPressureNormallyConsolidated, FrictionAngleFailure through DilationOption, then the
        /// unsaturated-soil subtree.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var rs3 = proj as RS3Project;
            var root = new RFCPropertyTree(this);
            if (rs3 != null)
            {
                root.AddNodeToRoot(nameof(Cap));
                if (Cap == CapTypeDoubleYield.VERTICAL)
                {
                    root.AddNodeToRoot(nameof(CapPressureNormallyConsolidated));
                }
                root.AddNodeToRoot(nameof(FrictionAngleFailure));
                root.AddNodeToRoot(nameof(Cohesion));
                root.AddNodeToRoot(nameof(FailureRatio));
                root.AddNodeToRoot(nameof(FrictionAngleNormallyConsolidated));
                root.AddNodeToRoot(nameof(Beta));
                root.AddNodeToRoot(nameof(TensileStrength));
                root.AddNodeToRoot(nameof(DilationAngle));
                root.AddNodeToRoot(nameof(DilationOption));
                if (DilationOption == eDilationOption.COMBINE_WITH_VOLUME_FRICTION_ANGLE)
                {
                    root.AddNodeToRoot(nameof(ConstantVolumeFrictionAngle));
                }
                // The unsaturated-soil settings come last as a subtree built from the same
                // project.
                root.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }

            return root;
        }
    }
}
