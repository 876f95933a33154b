/*
 * Holds the input values of one bolt kind, reported as BoltType.SWELLEX_BOLT: tensile and residual
 * capacities, tributary area, modulus, bond strength and stiffness, forces, several flags and four
 * text fields. Each property setter compares the new value with its backing field and raises a
 * change notification carrying the old and new values only when they differ. restoreDefaults seeds
 * metric values through a Units converter, ConvertToUnit rescales the numeric ones, and toXML and
 * fromXML store and read them under fixed keys. buildTree chooses which properties appear in the
 * property tree. copyFrom, reached through the copy constructor and clone, copies every value
 * declared here plus CommonType and ShortCommonType.
 */
using LORRAVIA;

namespace RS3
{
    public class SwellexBolt : RS3Bolt, IBoltFacePlate, IBoltJointShear
    {
        #region Constants

        /// <summary>
        /// Metric default area handed to units.convert_area in restoreDefaults; 2325.0E-7 is
        /// 2.325e-4 before conversion.
        /// </summary>
        public const double DEFAULT_TRIB_AREA = 2325.0E-7;
        /// <summary>
        /// Metric default bond strength handed to units.convert_bond_strength in restoreDefaults.
        /// </summary>
        public const double DEFAULT_BOND_STRENGTH = 0.17;

        #endregion Constants

        #region Member variables

        /// <summary>
        /// A public field rather than a property, so assigning it raises no change notification;
        /// restoreDefaults sets it true, and copyFrom, toXML and fromXML carry it along.
        /// </summary>
        public bool IsSwellex;
        private string _bondType;
        private string _bondMaterial;
        private double _tensileCapacity;
        private double _tributaryArea;
        private double _boltModulus;
        private double _bondStrength;
        private double _bondShearStiffness;
        private double _residualTensileCapacity;
        private bool _isJointShear;
        private bool _isAttachedFacePlates;
        private bool _isPullOutForce;
        private double _force;
        private double _preTensioningForce;
        private bool _isConstantForce;

        #endregion Member variables

        #region Constructors/Destructors

        /// <summary>
        /// Leaves every field at its language default (0, false or null) until restoreDefaults,
        /// fromXML or copyFrom fills it.
        /// </summary>
        public SwellexBolt()
        {
        }

        public SwellexBolt(Bolt other)
        {
            // If other is null or not a SwellexBolt, copyFrom copies nothing and the new instance
            // keeps its language defaults.
            copyFrom(other);
        }

        #endregion Constructors/Destructors

        #region Properties

        public override BoltType BoltType
        {
            get { return BoltType.SWELLEX_BOLT; }
        }

        #endregion Properties

        #region Public Methods

        public override void copyFrom(Bolt temp)
        {
            // The type test also rejects null, so any other bolt type is silently ignored rather
            // than partly copied.
            if (temp != null && temp is SwellexBolt)
            {
                var other = temp as SwellexBolt;
                // Every copy goes through the public setters, so each value that differs from this
                // instance's current one raises its own change notification, and equal values stay
                // silent.
                TensileCapacity = other.TensileCapacity;
                TributaryArea = other.TributaryArea;
                BoltModulus = other.BoltModulus;
                BondStrength = other.BondStrength;
                BondShearStiffness = other.BondShearStiffness;
                ResidualTensileCapacity = other.ResidualTensileCapacity;
                IsJointShear = other.IsJointShear;
                IsAttachedFacePlates = other.IsAttachedFacePlates;
                IsPullOutForce = other.IsPullOutForce;
                Force = other.Force;
                PreTensioningForce = other.PreTensioningForce;
                IsConstantForce = other.IsConstantForce;
                // CommonType and ShortCommonType are copied here even though their storage is not
                // declared in this class.
                CommonType = other.CommonType;
                ShortCommonType = other.ShortCommonType;
                BondType = other.BondType;
                BondMaterial = other.BondMaterial;
                IsSwellex = other.IsSwellex;
            }
        }

        #endregion Public Methods

        #region User Properties

        public string BondType
        {
            get { return _bondType; }
            set
            {
                // Plain string equality is used, so changing the case alone, such as "A" to "a",
                // counts as a change and raises a notification.
                if (_bondType != value)
                {
                    string oldValue = _bondType;
                    _bondType = value;
                    RaisePropertyChanged(nameof(BondType), oldValue, value);
                }
            }
        }

        public string BondMaterial
        {
            get { return _bondMaterial; }
            set
            {
                if (_bondMaterial != value)
                {
                    string oldValue = _bondMaterial;
                    _bondMaterial = value;
                    RaisePropertyChanged(nameof(BondMaterial), oldValue, value);
                }
            }
        }

        /// <summary>
        /// The "[0,inf)" range and unit type in the attribute are metadata only; the setter accepts
        /// negative values without complaint.
        /// </summary>
        [DisplayProperty("Tensile Capacity", "[0,inf)", Unit.UnitType.FORCE, nameof(TensileCapacity))]
        public double TensileCapacity
        {
            get { return _tensileCapacity; }
            set
            {
                // Exact double comparison: assigning a value bit-identical to the stored one
                // raises nothing, while any tiny difference left by a conversion does raise a
                // notification.
                if (_tensileCapacity != value)
                {
                    double oldValue = _tensileCapacity;
                    _tensileCapacity = value;
                    RaisePropertyChanged(nameof(TensileCapacity), oldValue, value);
                }
            }
        }

        [DisplayProperty("Tributary Area", "[0,inf)", Unit.UnitType.AREA, nameof(TributaryArea))]
        public double TributaryArea
        {
            get { return _tributaryArea; }
            set
            {
                if (_tributaryArea != value)
                {
                    double oldValue = _tributaryArea;
                    _tributaryArea = value;
                    RaisePropertyChanged(nameof(TributaryArea), oldValue, value);
                }
            }
        }

        [DisplayProperty("Bolt Modulus, E", "[0,inf)", Unit.UnitType.PRESSURE, nameof(BoltModulus))]
        public double BoltModulus
        {
            get { return _boltModulus; }
            set
            {
                if (_boltModulus != value)
                {
                    double oldValue = _boltModulus;
                    _boltModulus = value;
                    RaisePropertyChanged(nameof(BoltModulus), oldValue, value);
                }
            }
        }

        [DisplayProperty("Bond Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(BondStrength))]
        public double BondStrength
        {
            get { return _bondStrength; }
            set
            {
                if (_bondStrength != value)
                {
                    double oldValue = _bondStrength;
                    _bondStrength = value;
                    RaisePropertyChanged(nameof(BondStrength), oldValue, value);
                }
            }
        }

        [DisplayProperty("Bond Shear Stiffness", "[0,inf)", Unit.UnitType.PRESSURE, nameof(BondShearStiffness))]
        public double BondShearStiffness
        {
            get { return _bondShearStiffness; }
            set
            {
                if (_bondShearStiffness != value)
                {
                    double oldValue = _bondShearStiffness;
                    _bondShearStiffness = value;
                    RaisePropertyChanged(nameof(BondShearStiffness), oldValue, value);
                }
            }
        }

        [DisplayProperty("Residual Tensile Capacity", "[0,inf)", Unit.UnitType.FORCE, nameof(ResidualTensileCapacity))]
        public double ResidualTensileCapacity
        {
            get { return _residualTensileCapacity; }
            set
            {
                if (_residualTensileCapacity != value)
                {
                    double oldValue = _residualTensileCapacity;
                    _residualTensileCapacity = value;
                    RaisePropertyChanged(nameof(ResidualTensileCapacity), oldValue, value);
                }
            }
        }

        [DisplayProperty("Is Joint Shear", nameof(IsJointShear))]
        public bool IsJointShear
        {
            get { return _isJointShear; }
            set
            {
                if (_isJointShear != value)
                {
                    bool oldValue = _isJointShear;
                    _isJointShear = value;
                    RaisePropertyChanged(nameof(IsJointShear), oldValue, value);
                }
            }
        }

        [DisplayProperty("Attached Face Plates", nameof(IsAttachedFacePlates))]
        public bool IsAttachedFacePlates
        {
            get { return _isAttachedFacePlates; }
            set
            {
                if (_isAttachedFacePlates != value)
                {
                    bool oldValue = _isAttachedFacePlates;
                    _isAttachedFacePlates = value;
                    RaisePropertyChanged(nameof(IsAttachedFacePlates), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Has no DisplayProperty attribute, yet buildTree uses it to decide whether the Force node
        /// is shown.
        /// </summary>
        public bool IsPullOutForce
        {
            get { return _isPullOutForce; }
            set
            {
                if (_isPullOutForce != value)
                {
                    bool oldValue = _isPullOutForce;
                    _isPullOutForce = value;
                    RaisePropertyChanged(nameof(IsPullOutForce), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Labelled "Pull Out Force" for display; it only reaches the property tree while
        /// IsPullOutForce is true.
        /// </summary>
        [DisplayProperty("Pull Out Force", "[0,inf)", Unit.UnitType.FORCE, nameof(Force))]
        public double Force
        {
            get { return _force; }
            set
            {
                if (_force != value)
                {
                    double oldValue = _force;
                    _force = value;
                    RaisePropertyChanged(nameof(Force), oldValue, value);
                }
            }
        }

        [DisplayProperty("Pre-Tensioning Force", "[0,inf)", Unit.UnitType.FORCE, nameof(PreTensioningForce))]
        public double PreTensioningForce
        {
            get { return _preTensioningForce; }
            set
            {
                if (_preTensioningForce != value)
                {
                    double oldValue = _preTensioningForce;
                    _preTensioningForce = value;
                    RaisePropertyChanged(nameof(PreTensioningForce), oldValue, value);
                }
            }
        }

        [DisplayProperty("Constant Force in Installation", nameof(IsConstantForce))]
        public bool IsConstantForce
        {
            get { return _isConstantForce; }
            set
            {
                if (_isConstantForce != value)
                {
                    bool oldValue = _isConstantForce;
                    _isConstantForce = value;
                    RaisePropertyChanged(nameof(IsConstantForce), oldValue, value);
                }
            }
        }

        #endregion User Properties

        #region Abstract method definitions

        /// <summary>
        /// The cross-sectional area is the stored TributaryArea itself, with no calculation from
        /// other dimensions.
        /// </summary>
        public override double getCrossSectionalArea()
        {
            return TributaryArea;
        }

        public override Bolt clone()
        {
            // The argument is a SwellexBolt, so copyFrom takes its copying branch and the clone
            // receives all values.
            return new SwellexBolt(this);
        }

        /// <summary>
        /// Each numeric default is written as a metric number and converted by units before
        /// storage; for example, the tensile capacity of 100E-3, that is 0.1 in metric force units,
        /// becomes whatever force value the chosen unit system gives.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            // Unit conversion from metric to internal.
            TensileCapacity = units.convert_force(100E-3, 2);
            TributaryArea = units.convert_area(DEFAULT_TRIB_AREA, 8);
            BoltModulus = units.convert_pressure(200E3, 0);
            BondStrength = units.convert_bond_strength(DEFAULT_BOND_STRENGTH, 3);
            BondShearStiffness = units.convert_pressure(100, 0);
            ResidualTensileCapacity = units.convert_force(0, 1);
            // Joint shear starts off, face plates attached, constant force on and the pull-out
            // force hidden from the tree.
            IsJointShear = false;
            IsAttachedFacePlates = true;
            PreTensioningForce = units.convert_force(0, 1);
            IsConstantForce = true;
            IsPullOutForce = false;
            // Must hide the following columns
            CommonType = "";
            ShortCommonType = "";
            BondMaterial = "";
            BondType = "";
            // Set directly on the field, so unlike the assignments above it raises no
            // notification.
            IsSwellex = true;

            // Force gets its default even though buildTree hides it while IsPullOutForce is false.
            Force = units.convert_force(0, 1);
        }

        /// <summary>
        /// Numeric values and flags are written from their backing fields under keys prefixed
        /// "Swellex", and the text values under unprefixed keys; the same key spellings must be
        /// used by fromXML.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("SwellexTensileCapacity", _tensileCapacity);
            xBoltType.Item("SwellexResidualTensileCapacity", _residualTensileCapacity);
            xBoltType.Item("SwellexTributaryArea", _tributaryArea);
            xBoltType.Item("SwellexBoltModulus", _boltModulus);
            xBoltType.Item("SwellexBondShearStiffness", _bondShearStiffness);
            xBoltType.Item("SwellexBondStrength", _bondStrength);
            xBoltType.Item("SwellexIsAttachedFacePlates", _isAttachedFacePlates);
            xBoltType.Item("SwellexPreTensioningForce", _preTensioningForce);
            xBoltType.Item("SwellexIsConstantForce", _isConstantForce);
            xBoltType.Item("SwellexIsPullOutForce", _isPullOutForce);
            xBoltType.Item("SwellexForce", _force);

            xBoltType.Item("SwellexIsJointShear", _isJointShear);
            // The null test reads the property but the written value is the backing field; a null
            // text is written as the fixed marker string so that fromXML can recognise it.
            xBoltType.Item("CommonType", CommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonType);
            xBoltType.Item("ShortCommonType", ShortCommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _shortCommonType);
            xBoltType.Item("BondMaterial", BondMaterial == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _bondMaterial);
            xBoltType.Item("BondType", BondType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _bondType);
            // IsSwellex is written last, after the four text values.
            xBoltType.Item("IsSwellex", IsSwellex);

            return xBoltType;
        }

        /// <summary>
        /// Reads keys in the same order toXML writes them, passing each field's current value along
        /// with its key, and assigns through the setters so that changed values raise
        /// notifications.
        /// </summary>
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            TensileCapacity = xBoltType.Item("SwellexTensileCapacity", _tensileCapacity);
            ResidualTensileCapacity = xBoltType.Item("SwellexResidualTensileCapacity", _residualTensileCapacity);
            TributaryArea = xBoltType.Item("SwellexTributaryArea", _tributaryArea);
            BoltModulus = xBoltType.Item("SwellexBoltModulus", _boltModulus);
            BondShearStiffness = xBoltType.Item("SwellexBondShearStiffness", _bondShearStiffness);
            BondStrength = xBoltType.Item("SwellexBondStrength", _bondStrength);
            IsAttachedFacePlates = xBoltType.Item("SwellexIsAttachedFacePlates", _isAttachedFacePlates);
            PreTensioningForce = xBoltType.Item("SwellexPreTensioningForce", _preTensioningForce);
            IsConstantForce = xBoltType.Item("SwellexIsConstantForce", _isConstantForce);
            IsPullOutForce = xBoltType.Item("SwellexIsPullOutForce", _isPullOutForce);
            Force = xBoltType.Item("SwellexForce", _force);

            IsJointShear = xBoltType.Item("SwellexIsJointShear", _isJointShear);
            // When the stored text equals the null marker the property becomes string.Empty, not
            // null, so a null saved by toXML is read back as an empty string; the key is looked up
            // twice, once to test and once to assign.
            CommonType = xBoltType.Item("CommonType", _commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonType", _commonType);
            ShortCommonType = xBoltType.Item("ShortCommonType", _shortCommonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("ShortCommonType", _shortCommonType);
            BondMaterial = xBoltType.Item("BondMaterial", _bondMaterial) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("BondMaterial", _bondMaterial);
            BondType = xBoltType.Item("BondType", _bondType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("BondType", _bondType);
            // IsSwellex is a field, so this assignment raises no notification even when the stored
            // flag differs.
            IsSwellex = xBoltType.Item("IsSwellex", IsSwellex);
        }

        /// <summary>
        /// Only the eight numeric values are rescaled, each with its own unit type; the flags and
        /// text values are unit-free and stay as they are.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            TensileCapacity = Units.SpecialConversions(_tensileCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            TributaryArea = Units.SpecialConversions(_tributaryArea, oldUnit, newUnit, Unit.UnitType.AREA);
            BoltModulus = Units.SpecialConversions(_boltModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            // Bond strength uses its own force-per-length unit type, not FORCE or PRESSURE, so it
            // scales differently from the capacities and the modulus.
            BondStrength = Units.SpecialConversions(_bondStrength, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH);
            BondShearStiffness = Units.SpecialConversions(_bondShearStiffness, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            ResidualTensileCapacity = Units.SpecialConversions(_residualTensileCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            Force = Units.SpecialConversions(_force, oldUnit, newUnit, Unit.UnitType.FORCE);
            PreTensioningForce = Units.SpecialConversions(_preTensioningForce, oldUnit, newUnit, Unit.UnitType.FORCE);
        }

        /// <summary>
        /// Extends the base tree by appending root nodes named after properties, in the order they
        /// are added here.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var old = base.buildTree(proj);

            // restoreDefaults sets ShortCommonType to "", so by default this node is left out; an
            // empty, null or whitespace-only value all hide it.
            if (!string.IsNullOrWhiteSpace(ShortCommonType))
                old.AddNodeToRoot("ShortCommonType", eRFCPropertyTreeFilters.NONE);
            // BondType, BondMaterial and CommonType are never added here, whatever their values.
            old.AddNodeToRoot("TensileCapacity", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("ResidualTensileCapacity", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("TributaryArea", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("BoltModulus", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("BondStrength", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("BondShearStiffness", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("IsJointShear", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("PreTensioningForce", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("IsConstantForce", eRFCPropertyTreeFilters.NONE);
            old.AddNodeToRoot("IsAttachedFacePlates", eRFCPropertyTreeFilters.NONE);
            // Force is listed only while IsPullOutForce is true, so toggling that flag changes
            // which nodes the next call to buildTree returns.
            if (IsPullOutForce)
                old.AddNodeToRoot("Force", eRFCPropertyTreeFilters.NONE);
            return old;
        }

        #endregion Abstract method definitions
    }
}
