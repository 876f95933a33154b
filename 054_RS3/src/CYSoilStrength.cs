/*
 * Holds the parameters of a plastic soil strength model with an optional elliptical cap: twelve
 * values, each with a backing field and a property that raises change events. restoreDefaults
 * seeds the fields. toXML and fromXML write and read them under fixed keys after the base class's
 * own entries. ConvertToUnit rescales the values that carry pressure or angle units. buildTree
 * lists the inputs for an RS3 project, adding the cap inputs only for an elliptical cap and the
 * constant volume friction angle only for one dilation option, and the Cap and DilationOption
 * setters notify those dependent names as well.
 */
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// The inherited UnsaturatedSoil object is handled next to the fields below: it is cloned,
    /// reset and shown in the tree by the same methods.
    /// </summary>
    public class CYSoilStrength : MaterialStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// The constructor only hands the material data to the base. Until restoreDefaults, fromXML
        /// or the clone initializer runs, the numeric fields here hold 0 and the enum fields their
        /// zero value.
        /// </summary>
        public CYSoilStrength(MaterialData m) : base(m) { }

        #region Model Properties

        /// <summary>
        /// buildTree reads this to decide whether AlfaCap and CapPressureNormallyConsolidated are
        /// shown. Those two values are still kept, saved and converted when the cap is NONE, so
        /// switching back to ELLIPTICAL shows what was entered before.
        /// </summary>
        private CapTypeCYSoil _cap;
        private double _alfaCap;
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
        /// Copies through the public setters, not the fields, so the new object raises a change
        /// event for each value that differs from its starting value. For example, a Cohesion of 10
        /// on the source fires Cohesion on the clone, while a value equal to the clone's current
        /// one fires nothing.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m )
        {
            var clone = new CYSoilStrength(m)
            {
                Cap = Cap,
                AlfaCap = AlfaCap,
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
            // The unsaturated-soil settings are a separate object. Their values are copied into
            // the clone's own instance after the initializer has run, rather than by sharing the
            // reference.
            clone.UnsaturatedSoil.clone(UnsaturatedSoil);
            return clone;
        }

        /// <summary>
        /// Writes the backing fields directly, so none of the setters' change events are raised and
        /// anything displaying this object has to refresh on its own. IsPlastic is switched off as
        /// part of the reset.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            IsPlastic = false;
            _cap = CapTypeCYSoil.NONE;
            _alfaCap = 1;
            _capPressureNormallyConsolidated = 1;
            _frictionAngleFailure = 30;
            // Cohesion and tensile strength go through the units object, so their defaults are
            // expressed in the current pressure unit. The angle and unitless defaults are stored
            // as plain numbers.
            _cohesion = units.convert_pressure(10, 1);
            _failureRatio = 0.9;
            _frictionAngleNormallyConsolidated = 2;
            _beta = 1;
            _tensileStrength = units.convert_pressure(10, 1);
            _dilationAngle = 5;
            // With DILATION_ONLY, buildTree hides ConstantVolumeFrictionAngle, even though its
            // default of 25 is still stored.
            _dilationOption = eDilationOption.DILATION_ONLY;
            _constantVolumeFrictionAngle = 25;
            // Resets the nested unsaturated-soil settings with the same units object.
            UnsaturatedSoil.restoreDefaults(units);
        }
        #endregion

        #region XML
        /// <summary>
        /// Writes the base entries first, then one item per field; the base call's return value is
        /// discarded and the same element is returned. Each key string here must match the one
        /// fromXML reads, character for character, or the value is not picked up when the file is
        /// loaded again.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            _ = base.toXML(xStrength, xDoc);

            xStrength.Item("Cap", _cap);
            xStrength.Item("AlfaCap", _alfaCap);
            xStrength.Item("CapPressureNC", _capPressureNormallyConsolidated);
            xStrength.Item("FrictionAngleFailure", _frictionAngleFailure);
            xStrength.Item("Cohesion", _cohesion);
            xStrength.Item("FailureRatio", _failureRatio);
            xStrength.Item("FrictionAngleNormallyConsolidated", _frictionAngleNormallyConsolidated);
            xStrength.Item("Beta", _beta);
            xStrength.Item("TensileStrength", _tensileStrength);
            // This key must stay exactly as it is written in fromXML, including its spelling;
            // changing only one side breaks reading the dilation angle from saved files.
            xStrength.Item("DilationAnlge", _dilationAngle);
            xStrength.Item("DilationOption", _dilationOption);
            xStrength.Item("ConstantVolumeFrictionAngle", _constantVolumeFrictionAngle);
            return xStrength;
        }

        /// <summary>
        /// Reads the base entries first, then each field under the same key that toXML uses,
        /// passing the field's current value along with the key. Results go straight into the
        /// fields, so no change events fire and nothing checks the ranges declared on the
        /// properties, such as [0,1] for FailureRatio.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // The generic overload is used for the two enum fields so the stored item is read back
            // as CapTypeCYSoil or eDilationOption.
            _cap = xStrength.Item<CapTypeCYSoil>("Cap", _cap);
            _alfaCap = xStrength.Item("AlfaCap", _alfaCap);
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
        /// Rescales the three pressure fields and the four angle fields from oldUnit to newUnit,
        /// writing them directly with no change events. AlfaCap, FailureRatio and Beta are unitless
        /// and the two enums carry no unit, so they are left as they are. A new field with a
        /// pressure or angle unit has to be added here, or it keeps its old-unit number after a
        /// unit switch.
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

        /// <summary>
        /// ELLIPTICAL is the member that buildTree checks before showing the cap inputs.
        /// </summary>
        public enum CapTypeCYSoil
        {
            [DescriptionWithFileLabel("None", "None")] NONE,
            [DescriptionWithFileLabel("Elliptical", "Elliptical")] ELLIPTICAL
        };

        [DisplayProperty("Cap", "Cap"), ResettingProperty, ComboProperty(typeof(CapTypeCYSoil))]
        public CapTypeCYSoil Cap
        {
            get => _cap;
            set {
                if (_cap != value) {
                    var old = _cap;
                    _cap = value;
                    RaisePropertyChanged(nameof(Cap), old, value);
                    // AlfaCap and CapPressureNormallyConsolidated are notified as well, with the
                    // old and new cap as the values, because buildTree shows them only for an
                    // elliptical cap. Their own stored values do not change.
                    RaisePropertyChanged(nameof(AlfaCap), old, value);
                    RaisePropertyChanged(nameof(CapPressureNormallyConsolidated), old, value);
                }
            }
        }

        /// <summary>
        /// Nothing in this class enforces the declared [0,inf) range. The setter stores any number
        /// and only skips the event when the value is unchanged.
        /// </summary>
        [DisplayProperty("Alfa Cap", "[0,inf)", Unit.UnitType.UNITLESS, "AlfaCap")]
        public double AlfaCap
        {
            get => _alfaCap;
            set
            {
                // The comparison is exact, so 1.0 and 1.0000001 count as different and the second
                // one raises an event.
                if (_alfaCap != value)
                {
                    var old = _alfaCap;
                    _alfaCap = value;
                    RaisePropertyChanged(nameof(AlfaCap), old, value);
                }
            }
        }

        [DisplayProperty("Normally Consolidated Cap Pressure", "[0,inf)", Unit.UnitType.PRESSURE, "CapPressureNormallyConsolidated")]
        public double CapPressureNormallyConsolidated
        {
            get => _capPressureNormallyConsolidated;
            set
            {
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
        /// This is the one input declared with the closed range [0,1] rather than an open upper
        /// bound; the setter still accepts any number.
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
        /// The declared upper bound is the current FrictionAngleFailure rather than a fixed number;
        /// with the defaults, that means 5 against 30. The setter does not compare the two values.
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
                    // ConstantVolumeFrictionAngle is notified too, because buildTree shows it only
                    // under COMBINE_WITH_VOLUME_FRICTION_ANGLE.
                    RaisePropertyChanged(nameof(ConstantVolumeFrictionAngle), old, value);
                }
            }
        }

        /// <summary>
        /// This value is stored and saved under every dilation option but shown only for one of
        /// them. Its declared bound is FrictionAngleFailure, so the defaults give 25 against 30.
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
        /// Lists the inputs in display order for an RS3 project; for any other project, or null,
        /// the root is returned with no nodes. For example, with Cap set to NONE and DILATION_ONLY,
        /// the list is Cap, then FrictionAngleFailure through DilationOption, then the
        /// unsaturated-soil subtree.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var rs3 = proj as RS3Project;
            var root = new RFCPropertyTree(this);
            if (rs3 != null)
            {
                root.AddNodeToRoot(nameof(Cap));
                if (Cap == CapTypeCYSoil.ELLIPTICAL)
                {
                    root.AddNodeToRoot(nameof(AlfaCap));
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
                // The unsaturated-soil settings are attached last as their own subtree, built from
                // the same project.
                root.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }

            return root;
        }
    }
}
