/*
 * Holds the strength parameters of the CHSoil material model and connects them to the property
 * editor, project files and unit changes. Each property setter stores a new value only when it
 * differs from the old one, then raises a change event carrying the old and new values. In
 * contrast, restoreDefaults, fromXML and ConvertToUnit write the backing fields directly and raise
 * no events. internal_clone copies every parameter through the setters onto a new instance bound
 * to another MaterialData, and the unsaturated-soil settings are copied or reset alongside.
 * buildTree chooses which parameters the editor lists, showing the constant volume friction angle
 * only when the dilation option is DILATION_ONLY.
 */
using LORRAVIA;

namespace RS3
{
    // Material strength under CHSoil
    public class CHSoilStrength : MaterialStrength, IPlasticStrengthOnly
    {

        /// <summary>
        /// Backing fields for the properties below. Angles and pressures are held in the project's
        /// current units, and ConvertToUnit rescales them when those units change.
        /// </summary>
        private double _frictionAngleFailure;
        private double _cohesion;
        private double _failureRatio;
        private double _frictionAngleNormallyConsolidated;
        private double _tensileStrength;
        private double _dilationAngle;
        private eDilationOption _dilationOption;
        private double _constantVolumeFrictionAngle;

        #region CH Soil Properties

        [DisplayProperty(
            "Friction Angle - Failure",
            "[0,inf)",
            Unit.UnitType.ANGLE,
            "FrictionAngleFailure"
        )]
        public double FrictionAngleFailure
        {
            get => _frictionAngleFailure;
            set
            {
                // Skipping equal values means an assignment that changes nothing raises no event.
                // For example, when internal_clone copies a value the new instance already holds,
                // no event fires.
                if (_frictionAngleFailure != value)
                {
                    double temp = _frictionAngleFailure;
                    _frictionAngleFailure = value;
                    RaisePropertyChanged("FrictionAngleFailure", temp, value);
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
                    double temp = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged("Cohesion", temp, value);
                }
            }
        }

        /// <summary>
        /// The value is unitless, so ConvertToUnit leaves it as it is.
        /// </summary>
        [DisplayProperty("Failure Ratio", "[0,1]", Unit.UnitType.UNITLESS, "FailureRatio")]
        public double FailureRatio
        {
            get => _failureRatio;
            set
            {
                if (_failureRatio != value)
                {
                    double temp = _failureRatio;
                    _failureRatio = value;
                    RaisePropertyChanged("FailureRatio", temp, value);
                }
            }
        }

        [DisplayProperty(
            "Friction Angle - Normally Consolidated",
            "[0,inf)",
            Unit.UnitType.ANGLE,
            "FrictionAngleNormallyConsolidated"
        )]
        public double FrictionAngleNormallyConsolidated
        {
            get => _frictionAngleNormallyConsolidated;
            set
            {
                if (_frictionAngleNormallyConsolidated != value)
                {
                    double temp = _frictionAngleNormallyConsolidated;
                    _frictionAngleNormallyConsolidated = value;
                    RaisePropertyChanged("FrictionAngleNormallyConsolidated", temp, value);
                }
            }
        }

        [DisplayProperty(
            "Tensile Strength",
            "[0,inf)",
            Unit.UnitType.PRESSURE,
            "TensileStrength"
        )]
        public double TensileStrength
        {
            get => _tensileStrength;
            set
            {
                if (_tensileStrength != value)
                {
                    double temp = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged("TensileStrength", temp, value);
                }
            }
        }

        /// <summary>
        /// The upper bound of this range is another property, FrictionAngleFailure. The setter
        /// itself performs no range check and stores whatever it is given.
        /// </summary>
        [DisplayProperty(
            "Dilation Angle",
            "[0,FrictionAngleFailure]",
            Unit.UnitType.ANGLE,
            "DilationAngle"
        )]
        public double DilationAngle
        {
            get => _dilationAngle;
            set
            {
                if (_dilationAngle != value)
                {
                    double temp = _dilationAngle;
                    _dilationAngle = value;
                    RaisePropertyChanged("DilationAngle", temp, value);
                }
            }
        }

        /// <summary>
        /// Besides its own change event, this setter raises one for ConstantVolumeFrictionAngle.
        /// buildTree lists that parameter only under DILATION_ONLY, so switching the option changes
        /// whether it is shown.
        /// </summary>
        [DisplayProperty("Dilation Option", "DilationOption")]
        [ResettingProperty]
        [ComboProperty(typeof(eDilationOption))]
        public eDilationOption DilationOption
        {
            get => _dilationOption;
            set
            {
                if (_dilationOption != value)
                {
                    eDilationOption temp = _dilationOption;
                    _dilationOption = value;
                    RaisePropertyChanged("DilationOption", temp, value);
                    RaisePropertyChanged("ConstantVolumeFrictionAngle", temp, value);
                }
            }
        }

        [DisplayProperty(
            "Constant Volume Friction Angle",
            "[0,FrictionAngleFailure]",
            Unit.UnitType.ANGLE,
            "ConstantVolumeFrictionAngle"
        )]
        public double ConstantVolumeFrictionAngle
        {
            get => _constantVolumeFrictionAngle;
            set
            {
                if (_constantVolumeFrictionAngle != value)
                {
                    double temp = _constantVolumeFrictionAngle;
                    _constantVolumeFrictionAngle = value;
                    RaisePropertyChanged("ConstantVolumeFrictionAngle", temp, value);
                }
            }
        }

        #endregion

        #region Constructor/Deconstructor
        public CHSoilStrength(MaterialData m) : base(m)
        {
        }

        /// <summary>
        /// Every parameter passes through the public setters in the object initializer, so the copy
        /// raises change events only for values that differ from what the new instance already
        /// holds. The unsaturated-soil settings are not properties set here, so they are copied
        /// after construction from this instance's UnsaturatedSoil.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            var dolly =
                new CHSoilStrength(m)
                {
                    FrictionAngleFailure = FrictionAngleFailure,
                    Cohesion = Cohesion,
                    FailureRatio = FailureRatio,
                    FrictionAngleNormallyConsolidated = FrictionAngleNormallyConsolidated,
                    TensileStrength = TensileStrength,
                    DilationAngle = DilationAngle,
                    DilationOption = DilationOption,
                    ConstantVolumeFrictionAngle = ConstantVolumeFrictionAngle
                };
            dolly.UnsaturatedSoil.clone(UnsaturatedSoil);
            return dolly;
        }

        #endregion

        #region Implement abstract


        /// <summary>
        /// Writes the fields directly, so no change events fire, and marks the material as not
        /// plastic. Cohesion and tensile strength go through units.convert_pressure so they are
        /// expressed in the project's pressure unit; the angles are plain numbers. With these
        /// defaults the dilation angle (5) and the constant volume friction angle (25) both lie
        /// within their [0, FrictionAngleFailure] range, since FrictionAngleFailure is 30. The
        /// dilation option starts as DILATION_ONLY, so a fresh material shows the constant volume
        /// friction angle.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            IsPlastic = false;
            _frictionAngleFailure = 30.0;
            _cohesion = units.convert_pressure(10, 1);
            _failureRatio = 0.9;
            _frictionAngleNormallyConsolidated = 2.0;
            _tensileStrength = units.convert_pressure(10, 1);
            _dilationAngle = 5.0;
            _dilationOption = eDilationOption.DILATION_ONLY;
            _constantVolumeFrictionAngle = 25;
            UnsaturatedSoil.restoreDefaults(units);
        }
        /// <summary>
        /// The base class writes its data first, then each field is written under a fixed element
        /// name. Every name here must match exactly the one read in fromXML, or a saved value will
        /// not load back into its field.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("FrictionAngleFailure", _frictionAngleFailure);
            xStrength.Item("Cohesion", _cohesion);
            xStrength.Item("FailureRatio", _failureRatio);
            xStrength.Item("FrictionAngleNormallyConsolidated", _frictionAngleNormallyConsolidated);
            xStrength.Item("TensileStrength", _tensileStrength);
            xStrength.Item("DilationAnlge", _dilationAngle);
            xStrength.Item("DilationOption", _dilationOption);
            xStrength.Item("ConstantVolumeFrictionAngle", _constantVolumeFrictionAngle);
            return xStrength;
        }
        /// <summary>
        /// Mirrors toXML in the same order, base data first. Each read passes the field's current
        /// value as the default argument, and the result is written straight to the field, so
        /// loading raises no change events.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _frictionAngleFailure = xStrength.Item("FrictionAngleFailure", _frictionAngleFailure);
            _cohesion = xStrength.Item("Cohesion", _cohesion);
            _failureRatio = xStrength.Item("FailureRatio", _failureRatio);
            _frictionAngleNormallyConsolidated = xStrength.Item("FrictionAngleNormallyConsolidated",
                _frictionAngleNormallyConsolidated);
            _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
            _dilationAngle = xStrength.Item("DilationAnlge", _dilationAngle);
            _dilationOption = xStrength.Item("DilationOption", _dilationOption);
            _constantVolumeFrictionAngle = xStrength.Item("ConstantVolumeFrictionAngle",
                _constantVolumeFrictionAngle);
        }
        /// <summary>
        /// The four angles are converted as ANGLE, and cohesion and tensile strength as PRESSURE.
        /// The failure ratio (unitless) and the dilation option (an enum) are left unchanged.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            _frictionAngleFailure = Units.SpecialConversions(_frictionAngleFailure, oldUnit,
                newUnit, Unit.UnitType.ANGLE);
            _cohesion = Units.SpecialConversions(_cohesion, oldUnit,
                newUnit, Unit.UnitType.PRESSURE);
            _frictionAngleNormallyConsolidated = Units.SpecialConversions(_frictionAngleNormallyConsolidated,
                oldUnit, newUnit, Unit.UnitType.ANGLE);
            _tensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit,
                newUnit, Unit.UnitType.PRESSURE);
            _dilationAngle = Units.SpecialConversions(_dilationAngle, oldUnit,
                newUnit, Unit.UnitType.ANGLE);
            _constantVolumeFrictionAngle = Units.SpecialConversions(_constantVolumeFrictionAngle, oldUnit,
                newUnit, Unit.UnitType.ANGLE);
        }
        /// <summary>
        /// When proj is not an RS3Project, the tree is returned with no parameter nodes and no
        /// unsaturated-soil subtree. Otherwise nodes are added in display order, and the
        /// unsaturated-soil subtree is appended last.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project rsinstance = proj as RS3Project;
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (rsinstance != null)
            {
                tree.AddNodeToRoot("FrictionAngleFailure", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("Cohesion", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("FailureRatio", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("FrictionAngleNormallyConsolidated", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("TensileStrength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("DilationAngle", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("DilationOption", eRFCPropertyTreeFilters.NONE);
                // Tied to the extra change event raised by the DilationOption setter, which lets
                // the editor add or drop this row when the option changes.
                if (DilationOption == eDilationOption.DILATION_ONLY)
                {
                    tree.AddNodeToRoot("ConstantVolumeFrictionAngle", eRFCPropertyTreeFilters.NONE);
                }
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }
        #endregion
    }
}
