/*
 * Holds the input settings of a geotextile reinforcement as a Bolt subtype: interface shear
 * strength, tensile and long-term strengths, design and manufacturer factors, connection strength
 * and friction-factor settings. Each property setter stores a new value only when it differs from
 * the current one, then raises a change notification with the old and new values. restoreDefaults
 * fills a fresh object, copyFrom and clone duplicate one, and toXML and fromXML write and read
 * matching keys. ConvertToUnit rescales the values that carry a unit. Three tree builders pick
 * which properties a property tree lists from the current enum and flag values.
 */
namespace Slide3
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using LORRAVIA;

    /// <summary>
    /// Reports BoltType.GEOTEXTILE and keeps all of its state in private fields behind
    /// change-notifying properties. A default-constructed object has zero numbers, false flags,
    /// default enum values and an empty depth list. Callers normally follow construction with
    /// restoreDefaults(Units) to get working values, or with copyFrom or fromXML to take values
    /// from elsewhere.
    /// </summary>
    public class GeoTextile : Bolt, IMaterialDependent, IAdhesion, IFrictionAngle, IPulloutStripping, IDesignFactors
    {

        #region Private fields

        /// <summary>
        /// copyFrom, restoreDefaults, fromXML and ConvertToUnit write these fields through the
        /// property setters, so those paths raise change notifications. toXML reads the fields
        /// directly.
        /// </summary>
        private BoltForceOrientation _forceOrientation;
        private double _adhesion;
        private double _frictionAngle;
        private bool _materialDependent;
        private bool _ignoreOtherPartialFactors;
        private bool _defineCustomFactors;

        /// <summary>
        /// Design and manufacturer factors. restoreDefaults sets Creep, Installation, Deterioration
        /// and FactorOfSafety to 1.1, Weather to 1.0, Connections to 4.0, and Chem and Extrap to
        /// 0.0. They have no unit type, and ConvertToUnit leaves every one of them unchanged.
        /// </summary>
        private double _creep;
        private double _installation;
        private double _deterioration;
        private double _factor_of_safety;
        private double _chem;
        private double _connections;
        private double _extrap;
        private double _weather;

        /// <summary>
        /// Both are force per length and are rescaled by ConvertToUnit. buildGeneralTree shows
        /// AllowableStrength when its active argument is true and LongTermStrength when it is
        /// false.
        /// </summary>
        private double _long_term_strength;
        private double _allowable_strength;
        /// <summary>
        /// Starts as an empty list, so a freshly constructed object already has a non-null list for
        /// toXML and copyFrom to use. restoreDefaults replaces it with a list of
        /// DEFAULT_NUM_DATA_POINTS blank points.
        /// </summary>
        private List<DepthDependentPoint> _depth_dependent_strengths = new List<DepthDependentPoint>();

        private double _stripCoverage;
        private double _tensileStrengthMax;
        /// <summary>
        /// _tensileStrengthMin is the single backing field for TensileStrengthMin,
        /// LongTermStrengthMin and AllowableStrengthMin. Writing any of the three changes what all
        /// three return.
        /// </summary>
        private double _tensileStrengthMin;

        /// <summary>
        /// The anisotropic model also decides whether the pullout tree lists _criticalAngle. Only
        /// CRITICAL_ANGLE and LINEAR_CRITICAL_ANGLE add it.
        /// </summary>
        private GeotextileAnistropicModel _anisoModel;
        private double _criticalAngle;
        private BoltShearStrengthModel _shearStrengthModel;
        private bool _zeroStrengthInCompression;

        /// <summary>
        /// Connection strength settings. The constant strength, reference elevation and unit weight
        /// are rescaled by ConvertToUnit. The depth-dependent points are written and read as a
        /// nested XML list of DepthDependentPoint elements.
        /// </summary>
        private GeosyntheticConnectionStrengthInput _connectionStrengthInput;
        private double _constantConnectionStrength;
        private double _referenceElevation;
        private double _matUnitWeight;

        /// <summary>
        /// Listed in the pullout tree only when ShearStrengthInputType is
        /// COEFFICIENT_OF_INTERATION. restoreDefaults sets it to 0.67.
        /// </summary>
        private double _coefficientOfInteraction;

        /// <summary>
        /// Friction-factor inputs. The pullout tree shows _frictionFactor for the CONSTANT function
        /// type and the four reference fields for any other type. Of these fields, only the
        /// reference elevation and reference depth carry a length unit and are converted between
        /// unit systems.
        /// </summary>
        private double _frictionFactor;
        private double _frictionFactorReferenceElevation;
        private double _frictionFactorAtTop;
        private double _frictionFactorReferenceDepth;
        private double _frictionFactorAtReferenceDepth;
        /// <summary>
        /// These two selectors decide which interface shear fields GetPulloutStrippingTree lists.
        /// The tree reads their current values each time it is built.
        /// </summary>
        private GeosyntheticShearStrengthInputType _shearStrengthInputType;
        private GeosyntheticFrictionFactorFunctionType _frictionFactorFunctionType;

        /// <summary>
        /// Number of blank DepthDependentPoint entries that restoreDefaults puts in the depth list.
        /// A reset object therefore holds 5 points.
        /// </summary>
        public const int DEFAULT_NUM_DATA_POINTS = 5;

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Leaves every field at its language default. The depth list is non-null only because of
        /// its field initializer.
        /// </summary>
        public GeoTextile() { }

        /// <summary>
        /// Copies all state through copyFrom. A property added to this class reaches clones and
        /// copies only if copyFrom assigns it.
        /// </summary>
        public GeoTextile(GeoTextile other)
        {
            this.copyFrom(other);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Fixed type tag for this subtype. toXML also writes the file label of BoltType.GEOTEXTILE
        /// under the key BoltTypeName.
        /// </summary>
        public override BoltType BoltType { get { return BoltType.GEOTEXTILE; } }

        #endregion

        #region Methods

        /// <summary>
        /// Copies every GeoTextile property from temp through the public setters. Each value that
        /// differs from this object's current one raises its own change notification here.
        /// </summary>
        public override void copyFrom(Bolt temp)
        {
            // A null argument, or any Bolt that is not a GeoTextile, leaves this object unchanged
            // and raises no error.
            if (temp != null && temp is GeoTextile)
            {
                GeoTextile castTemp = temp as GeoTextile;
                this.ForceOrientation = castTemp.ForceOrientation;
            
                // The shear inputs are copied first, then the tensile values and model selectors,
                // and the common-type strings after them. No setter here depends on another, so
                // the order of these assignments does not affect the result.
                this.Adhesion = castTemp.Adhesion;
                this.FrictionAngle = castTemp.FrictionAngle;

                this.StripCoverage = castTemp.StripCoverage;
                this.TensileStrengthMax = castTemp.TensileStrengthMax;
                this.TensileStrengthMin = castTemp.TensileStrengthMin;
                this.ShearStrengthModel = castTemp.ShearStrengthModel;

                this.MaterialDependent = castTemp.MaterialDependent;
                this.IgnoreOtherPartialFactors = castTemp.IgnoreOtherPartialFactors;
                this.CriticalAngle = castTemp.CriticalAngle;
                this.AnisoModel = castTemp.AnisoModel;
                this.ZeroStrengthInCompression = castTemp.ZeroStrengthInCompression;

                // The three common-type strings are not declared in this class; toXML reads them
                // as _commonType, _shortCommonType and _commonTypeTooltip. They are copied here
                // with the rest, and a null source value gives a null copy.
                this.CommonType = castTemp.CommonType;
                this.ShortCommonType = castTemp.ShortCommonType;
                this.CommonTypeTooltip = castTemp.CommonTypeTooltip;

                this.Creep = castTemp.Creep;
                this.Installation = castTemp.Installation;
                this.Deterioration = castTemp.Deterioration;
                this.FactorOfSafety = castTemp.FactorOfSafety;
                this.LongTermStrength = castTemp.LongTermStrength;
                this.AllowableStrength = castTemp.AllowableStrength;
                this.Chem = castTemp.Chem;
                this.Connections = castTemp.Connections;
                this.Extrap = castTemp.Extrap;
                this.Weather = castTemp.Weather;
                this.DefineCustomManufacturerFactors = castTemp.DefineCustomManufacturerFactors;

                this.ConnectionStrengthInput = castTemp.ConnectionStrengthInput;
                this.ConstantConnectionStrength = castTemp.ConstantConnectionStrength;
                this.ReferenceElevation = castTemp.ReferenceElevation;
                this.MaterialUnitWeight = castTemp.MaterialUnitWeight;
                // A new list is built, so the copy and the source never share one List instance.
                // The entries are added as the source list holds them. A null source list leaves
                // the copy with an empty list.
                this._depth_dependent_strengths = new List<DepthDependentPoint>();
                if (castTemp.depth_dependent_strengths != null)
                {
                    this._depth_dependent_strengths.AddRange(castTemp.depth_dependent_strengths);
                }

                this.ShearStrengthInputType = castTemp.ShearStrengthInputType;
                this.CoefficientOfInteraction = castTemp.CoefficientOfInteraction;
                this.FrictionFactor = castTemp.FrictionFactor;
                this.FrictionFactorFunctionType = castTemp.FrictionFactorFunctionType;
                this.FrictionFactorAtTop = castTemp.FrictionFactorAtTop;
                this.FrictionFactorReferenceElevation = castTemp.FrictionFactorReferenceElevation;
                this.FrictionFactorAtReferenceDepth = castTemp.FrictionFactorAtReferenceDepth;
                this.FrictionFactorReferenceDepth = castTemp.FrictionFactorReferenceDepth;

                // The statistics map is rebuilt through StatsDictionary's copy constructor from
                // the source map, so this object gets its own map instance rather than the
                // source's reference.
                this.propStatsMap = new StatsDictionary(castTemp.propStatsMap);
            }
        }
        #endregion

        #region Framework properties

        #region Common

        /// <summary>
        /// The attributes drive how the property appears in property grids and searches. The range
        /// strings in the DisplayProperty attributes in this class are metadata only; the setters
        /// store whatever value they receive.
        /// </summary>
        [DisplayName("Force Orientation"), ComboProperty(typeof(BoltForceOrientation)), SearchableProperty(), ResettingProperty(), DisplayProperty("Force Orientation", "ForceOrientation")]
        public BoltForceOrientation ForceOrientation
        {
            get
            {
                return this._forceOrientation;
            }
            // This is the pattern every change-notifying setter below follows: compare with the
            // field, store, then call RaisePropertyChanged with a name string and the old and new
            // values. Assigning an equal value does nothing. For double properties, assigning NaN
            // always counts as a change, because NaN never compares equal to itself.
            set
            {
                if (this._forceOrientation != value)
                {
                    BoltForceOrientation oldValue = this._forceOrientation;
                    this._forceOrientation = value;
                    this.RaisePropertyChanged("ForceOrientation", oldValue, value);
                }
            }
        }

        #region Geosynthetic Properties
        [DisplayProperty("Adhesion", "[0,inf)", Unit.UnitType.PRESSURE, nameof(Adhesion)), StatisticalProperty(), SearchableProperty()]
        public double Adhesion
        {
            get
            {
                return this._adhesion;
            }
            // Converted as PRESSURE in ConvertToUnit. restoreDefaults sets it from 0.005 through
            // units.convert_pressure. It appears in the pullout tree only for
            // FRICTION_ANGLE_AND_COHESION input.
            set
            {
                if (this._adhesion != value)
                {
                    double oldValue = this._adhesion;
                    this._adhesion = value;
                    this.RaisePropertyChanged("Adhesion", oldValue, value);
                }
            }
        }

        [DisplayName("Friction Angle"), DisplayProperty("Friction Angle", "[0, 90)", Unit.UnitType.ANGLE, nameof(FrictionAngle)), StatisticalProperty, SearchableProperty()]
        public double FrictionAngle
        {
            get
            {
                return this._frictionAngle;
            }
            // An angle that restoreDefaults sets to 40.0 without any units conversion.
            // ConvertToUnit does not rescale it. It is listed in the pullout tree alongside
            // Adhesion and ShearStrengthModel.
            set
            {
                if (this._frictionAngle != value)
                {
                    double oldValue = this._frictionAngle;
                    this._frictionAngle = value;
                    this.RaisePropertyChanged("FrictionAngle", oldValue, value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Carries ResettingProperty and SubDialogProperty attributes. restoreDefaults sets it to
        /// false, and GetPulloutStrippingTree always lists it last under the interface shear
        /// strength node.
        /// </summary>
        [DisplayName("Material Dependent"), DisplayProperty("Material Dependent", nameof(MaterialDependent)), ResettingProperty(), SubDialogProperty()]
        public bool MaterialDependent
        {
            get
            {
                return this._materialDependent;
            }
            set
            {
                if (this._materialDependent != value)
                {
                    bool oldValue = this._materialDependent;
                    this._materialDependent = value;
                    this.RaisePropertyChanged("MaterialDependent", oldValue, value);
                }
            }
        }

        /// <summary>
        /// restoreDefaults sets this to true. It is copied, saved and read under the key
        /// IgnoreOtherPartialFactors, like the other flags.
        /// </summary>
        [DisplayProperty("Ignore Other Partial Factors", nameof(IgnoreOtherPartialFactors))]
        public bool IgnoreOtherPartialFactors
        {
            get
            {
                return this._ignoreOtherPartialFactors;
            }
            set
            {
                if (this._ignoreOtherPartialFactors != value)
                {
                    bool oldValue = this._ignoreOtherPartialFactors;
                    this._ignoreOtherPartialFactors = value;
                    this.RaisePropertyChanged("IgnoreOtherPartialFactors", oldValue, value);
                }
            }
        }

        #region Manufacturer Factor
        /// <summary>
        /// The only entry that GetDesignFactorTree lists under its Design Factors node.
        /// restoreDefaults sets it to false.
        /// </summary>
        [DisplayProperty("Define Custom Manufacturer Factors", nameof(DefineCustomManufacturerFactors)), SubDialogProperty(), ResettingProperty()]
        public bool DefineCustomManufacturerFactors
        {
            get
            {
                return this._defineCustomFactors;
            }
            set
            {
                if (this._defineCustomFactors != value)
                {
                    bool oldValue = this._defineCustomFactors;
                    this._defineCustomFactors = value;
                    this.RaisePropertyChanged("DefineCustomManufacturerFactors", oldValue, value);
                }
            }
        }

        /// <summary>
        /// A plain factor with no unit type, saved and read under the key Creep. Installation,
        /// Deterioration and FactorOfSafety below follow the same rules.
        /// </summary>
        [DisplayName("Creep"), SearchableProperty()]
        public double Creep
        {
            get
            {
                return this._creep;
            }
            set
            {
                if (this._creep != value)
                {
                    double oldValue = this._creep;
                    this._creep = value;
                    this.RaisePropertyChanged("Creep", oldValue, value);
                }
            }
        }

        [DisplayName("Installation"), SearchableProperty()]
        public double Installation
        {
            get
            {
                return this._installation;
            }
            set
            {
                if (this._installation != value)
                {
                    double oldValue = this._installation;
                    this._installation = value;
                    this.RaisePropertyChanged("Installation", oldValue, value);
                }
            }
        }

        [DisplayName("Deterioration"), SearchableProperty()]
        public double Deterioration
        {
            get
            {
                return this._deterioration;
            }
            set
            {
                if (this._deterioration != value)
                {
                    double oldValue = this._deterioration;
                    this._deterioration = value;
                    this.RaisePropertyChanged("Deterioration", oldValue, value);
                }
            }
        }

        [DisplayName("Factor of Safety"), SearchableProperty()]
        public double FactorOfSafety
        {
            get
            {
                return this._factor_of_safety;
            }
            set
            {
                if (this._factor_of_safety != value)
                {
                    double oldValue = this._factor_of_safety;
                    this._factor_of_safety = value;
                    this.RaisePropertyChanged("FactorOfSafety", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Chem, Connections, Extrap and Weather carry no display attributes here. They are still
        /// copied, saved, read and reset exactly like the factors above.
        /// </summary>
        public double Chem
        {
            get
            {
                return this._chem;
            }
            set
            {
                if (this._chem != value)
                {
                    double oldValue = this._chem;
                    this._chem = value;
                    this.RaisePropertyChanged("Chem", oldValue, value);
                }
            }
        }

        public double Connections
        {
            get
            {
                return this._connections;
            }
            set
            {
                if (this._connections != value)
                {
                    double oldValue = this._connections;
                    this._connections = value;
                    this.RaisePropertyChanged("Connections", oldValue, value);
                }
            }
        }

        public double Extrap
        {
            get
            {
                return this._extrap;
            }
            set
            {
                if (this._extrap != value)
                {
                    double oldValue = this._extrap;
                    this._extrap = value;
                    this.RaisePropertyChanged("Extrap", oldValue, value);
                }
            }
        }

        public double Weather
        {
            get
            {
                return this._weather;
            }
            set
            {
                if (this._weather != value)
                {
                    double oldValue = this._weather;
                    this._weather = value;
                    this.RaisePropertyChanged("Weather", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Shown under the Tensile node of buildGeneralTree when active is false, paired with
        /// LongTermStrengthMin. restoreDefaults sets it from 0.04 through
        /// units.convert_force_per_length.
        /// </summary>
        [DisplayName("Long Term Strength"), StatisticalProperty(), DisplayProperty("Max Long-Term Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(LongTermStrength)), SearchableProperty()]
        public double LongTermStrength
        {
            get
            {
                return this._long_term_strength;
            }
            set
            {
                if (this._long_term_strength != value)
                {
                    double oldValue = this._long_term_strength;
                    this._long_term_strength = value;
                    this.RaisePropertyChanged("LongTermStrength", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Shown under the Tensile node when active is true, paired with AllowableStrengthMin. Its
        /// default and its unit conversion are the same as for LongTermStrength.
        /// </summary>
        [DisplayName("Allowable Strength"), StatisticalProperty(), DisplayProperty("Max Allowable Tensile Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(AllowableStrength)), SearchableProperty()]
        public double AllowableStrength
        {
            get
            {
                return this._allowable_strength;
            }
            set
            {
                if (this._allowable_strength != value)
                {
                    double oldValue = this._allowable_strength;
                    this._allowable_strength = value;
                    this.RaisePropertyChanged("AllowableStrength", oldValue, value);
                }
            }
        }

        #endregion

        /// <summary>
        /// A percentage that restoreDefaults sets to 100.0. It is listed under the Spacing node of
        /// the general tree, and ConvertToUnit does not convert it.
        /// </summary>
        [DisplayName("Strip Coverage"), StatisticalProperty, DisplayProperty("Strip Coverage", "[1, 100]", Unit.UnitType.PERCENT, nameof(StripCoverage)), SearchableProperty()]
        public double StripCoverage
        {
            get
            {
                return this._stripCoverage;
            }
            set
            {
                if (this._stripCoverage != value)
                {
                    double oldValue = this._stripCoverage;
                    this._stripCoverage = value;
                    this.RaisePropertyChanged("StripCoverage", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Saved under the XML key TensileStrength, not TensileStrengthMax, and fromXML reads that
        /// same key. Renaming the key on one side only would leave loaded files with the current
        /// value instead of the stored one.
        /// </summary>
        [DisplayName("Maximum Tensile Strength"), StatisticalProperty, DisplayProperty("Maximum Tensile Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(TensileStrengthMax)), SearchableProperty]
        public double TensileStrengthMax
        {
            get
            {
                return this._tensileStrengthMax;
            }
            set
            {
                if (this._tensileStrengthMax != value)
                {
                    double oldValue = this._tensileStrengthMax;
                    this._tensileStrengthMax = value;
                    this.RaisePropertyChanged("TensileStrengthMax", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Shares its field with LongTermStrengthMin and AllowableStrengthMin. For files older than
        /// version 2.009, fromXML overwrites it with the maximum.
        /// </summary>
        [DisplayName("Minimum Tensile Strength"), StatisticalProperty, DisplayProperty("Minimum Tensile Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(TensileStrengthMin)), SearchableProperty]
        public double TensileStrengthMin
        {
            get
            {
                return this._tensileStrengthMin;
            }
            set
            {
                if (this._tensileStrengthMin != value)
                {
                    double oldValue = this._tensileStrengthMin;
                    this._tensileStrengthMin = value;
                    this.RaisePropertyChanged("TensileStrengthMin", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Another view of _tensileStrengthMin: reading or writing it is the same as using
        /// TensileStrengthMin, and its notification carries the name TensileStrengthMin. For
        /// example, setting it to 0.03 also makes TensileStrengthMin and AllowableStrengthMin
        /// return 0.03.
        /// </summary>
        [DisplayProperty("Min Long-Term Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(LongTermStrengthMin)), StatisticalProperty()]
        public double LongTermStrengthMin
        {
            get
            {
                return this._tensileStrengthMin;
            }
            set
            {
                if (this._tensileStrengthMin != value)
                {
                    double oldValue = this._tensileStrengthMin;
                    this._tensileStrengthMin = value;
                    this.RaisePropertyChanged("TensileStrengthMin", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Uses the same backing field and the same notification name as LongTermStrengthMin.
        /// buildGeneralTree lists it in place of LongTermStrengthMin when active is true.
        /// </summary>
        [DisplayProperty("Min Allowable Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(AllowableStrengthMin)), StatisticalProperty()]
        public double AllowableStrengthMin
        {
            get
            {
                return this._tensileStrengthMin;
            }
            set
            {
                if (this._tensileStrengthMin != value)
                {
                    double oldValue = this._tensileStrengthMin;
                    this._tensileStrengthMin = value;
                    this.RaisePropertyChanged("TensileStrengthMin", oldValue, value);
                }
            }
        }

        /// <summary>
        /// restoreDefaults sets this to LINEAR. It is saved and read as an enum file label through
        /// EnumViewConverter.
        /// </summary>
        [DisplayName("Anisotropic Model"), ComboProperty(typeof(GeotextileAnistropicModel)), DisplayProperty("Anisotropic Model", "AnisoModel"), ResettingProperty(), SearchableProperty()]
        public GeotextileAnistropicModel AnisoModel
        {
            get
            {
                return this._anisoModel;
            }
            set
            {
                if (this._anisoModel != value)
                {
                    GeotextileAnistropicModel oldValue = this._anisoModel;
                    this._anisoModel = value;
                    this.RaisePropertyChanged("AnisoModel", oldValue, value);
                }
            }
        }

        /// <summary>
        /// The range metadata allows any value. restoreDefaults sets 75.0 without units conversion,
        /// and the pullout tree lists it only for the CRITICAL_ANGLE and LINEAR_CRITICAL_ANGLE
        /// models.
        /// </summary>
        [DisplayName("Critical Angle"), StatisticalProperty, DisplayProperty("Critical Angle", "(-inf,inf)", Unit.UnitType.ANGLE, nameof(CriticalAngle))]
        public double CriticalAngle
        {
            get
            {
                return this._criticalAngle;
            }
            set
            {
                if (this._criticalAngle != value)
                {
                    double oldValue = this._criticalAngle;
                    this._criticalAngle = value;
                    this.RaisePropertyChanged("CriticalAngle", oldValue, value);
                }
            }
        }

        /// <summary>
        /// restoreDefaults sets this to LINEAR. The pullout tree lists it only when
        /// ShearStrengthInputType is FRICTION_ANGLE_AND_COHESION.
        /// </summary>
        [DisplayName("Shear Strength Model"), ComboProperty(typeof(BoltShearStrengthModel)), DisplayProperty("Shear Strength Model", "ShearStrengthModel"), SearchableProperty()]
        public BoltShearStrengthModel ShearStrengthModel
        {
            get
            {
                return this._shearStrengthModel;
            }
            set
            {
                if (this._shearStrengthModel != value)
                {
                    BoltShearStrengthModel oldValue = this._shearStrengthModel;
                    this._shearStrengthModel = value;
                    this.RaisePropertyChanged("ShearStrengthModel", oldValue, value);
                }
            }
        }

        /// <summary>
        /// restoreDefaults sets this to true. It is the single entry under the Properties node of
        /// the general tree.
        /// </summary>
        [DisplayName("Zero Strength in Compression"), DisplayProperty("Zero Strength In Compression", nameof(ZeroStrengthInCompression)), SearchableProperty()]
        public bool ZeroStrengthInCompression
        {
            get
            {
                return this._zeroStrengthInCompression;
            }
            set
            {
                if (this._zeroStrengthInCompression != value)
                {
                    bool oldValue = this._zeroStrengthInCompression;
                    this._zeroStrengthInCompression = value;
                    this.RaisePropertyChanged("ZeroStrengthInCompression", oldValue, value);
                }
            }
        }

        /// <summary>
        /// restoreDefaults sets this to CONSTANT. It is persisted as an enum file label, with the
        /// current value as the fallback when reading.
        /// </summary>
        [DisplayName("Connection Strength Input"), ComboProperty(typeof(GeosyntheticConnectionStrengthInput)), DisplayProperty("Connection Strength input", "ConnectionStrengthInput"), SearchableProperty(), ResettingProperty()]
        public GeosyntheticConnectionStrengthInput ConnectionStrengthInput
        {
            get
            {
                return this._connectionStrengthInput;
            }
            set
            {
                if (this._connectionStrengthInput != value)
                {
                    GeosyntheticConnectionStrengthInput oldValue = this._connectionStrengthInput;
                    this._connectionStrengthInput = value;
                    this.RaisePropertyChanged("ConnectionStrengthInput", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Force per length, rescaled by ConvertToUnit. restoreDefaults sets it from 0.04 through
        /// units.convert_force_per_length.
        /// </summary>
        [DisplayName("Connection Strength"), DisplayProperty("Connection Strength", "[0.0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(ConstantConnectionStrength)), SearchableProperty()]
        public double ConstantConnectionStrength
        {
            get
            {
                return this._constantConnectionStrength;
            }
            set
            {
                if (this._constantConnectionStrength != value)
                {
                    double oldValue = this._constantConnectionStrength;
                    this._constantConnectionStrength = value;
                    this.RaisePropertyChanged("ConstantConnectionStrength", oldValue, value);
                }
            }
        }

        /// <summary>
        /// A length that ConvertToUnit rescales. restoreDefaults sets it to 0.0, which needs no
        /// conversion.
        /// </summary>
        [DisplayName("Reference Elevation"), DisplayProperty("Reference Elevation", "[0.0,inf)", Unit.UnitType.LENGTH, nameof(ReferenceElevation)), SearchableProperty()]
        public double ReferenceElevation
        {
            get
            {
                return this._referenceElevation;
            }
            set
            {
                if (this._referenceElevation != value)
                {
                    double oldValue = this._referenceElevation;
                    this._referenceElevation = value;
                    this.RaisePropertyChanged("_referenceElevation", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Converted as UNIT_WEIGHT. restoreDefaults sets it from 0.02 through
        /// units.convert_unit_weight.
        /// </summary>
        [DisplayName("Material Unit Weight"), DisplayProperty("Material Unit Weight", "[0.0,inf)", Unit.UnitType.UNIT_WEIGHT, nameof(MaterialUnitWeight)), SearchableProperty()]
        public double MaterialUnitWeight
        {
            get
            {
                return this._matUnitWeight;
            }
            set
            {
                if (this._matUnitWeight != value)
                {
                    double oldValue = this._matUnitWeight;
                    this._matUnitWeight = value;
                    this.RaisePropertyChanged("_matUnitWeight", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter stores the given list reference directly, with
        /// no comparison and no change notification. restoreDefaults and fromXML change the list
        /// through Add and Clear, which raise nothing either.
        /// </summary>
        [DisplayProperty("Depth-dependent Connection Strength", "[0.0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, nameof(depth_dependent_strengths)), SubDialogProperty()]
        public List<DepthDependentPoint> depth_dependent_strengths
        {
            get
            {
                return this._depth_dependent_strengths;
            }
            set
            {
                this._depth_dependent_strengths = value;
            }
        }

        /// <summary>
        /// A unitless value with metadata range 0 to 1. restoreDefaults sets 0.67, and
        /// ConvertToUnit leaves it unchanged.
        /// </summary>
        [DisplayName("Coefficient of Interaction"), DisplayProperty("Coefficient of Interaction", "[0.0,1.0]", Unit.UnitType.UNITLESS, nameof(CoefficientOfInteraction)), SearchableProperty(), StatisticalProperty()]
        public double CoefficientOfInteraction
        {
            get
            {
                return this._coefficientOfInteraction;
            }
            set
            {
                if (this._coefficientOfInteraction != value)
                {
                    double oldValue = this._coefficientOfInteraction;
                    this._coefficientOfInteraction = value;
                    this.RaisePropertyChanged("CoefficientOfInteraction", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Unitless and not converted. restoreDefaults sets 0.4, and the pullout tree lists it only
        /// for the CONSTANT function type.
        /// </summary>
        [DisplayName("Friction Factor"), DisplayProperty("Friction Factor", "[0.0,inf)", Unit.UnitType.UNITLESS, nameof(FrictionFactor)), SearchableProperty(), StatisticalProperty()]
        public double FrictionFactor
        {
            get
            {
                return this._frictionFactor;
            }
            set
            {
                if (this._frictionFactor != value)
                {
                    double oldValue = this._frictionFactor;
                    this._frictionFactor = value;
                    this.RaisePropertyChanged("FrictionFactor", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Has the same display name as ReferenceElevation but its own field and XML key.
        /// restoreDefaults sets it from 20.0 through units.convert_length, and ConvertToUnit
        /// rescales it as a length.
        /// </summary>
        [DisplayName("Reference Elevation"), DisplayProperty("Reference Elevation", "[0.0,inf)", Unit.UnitType.LENGTH, nameof(FrictionFactorReferenceElevation)), SearchableProperty(), StatisticalProperty()]
        public double FrictionFactorReferenceElevation
        {
            get
            {
                return this._frictionFactorReferenceElevation;
            }
            set
            {
                if (this._frictionFactorReferenceElevation != value)
                {
                    double oldValue = this._frictionFactorReferenceElevation;
                    this._frictionFactorReferenceElevation = value;
                    this.RaisePropertyChanged("FrictionFactorReferenceElevation", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Unitless factor that restoreDefaults sets to 1.0. It is one of the four entries listed
        /// for any non-CONSTANT friction factor function type.
        /// </summary>
        [DisplayName("Friction Factor at Top"), DisplayProperty("Friction Factor at Top", "[0.0,inf)", Unit.UnitType.UNITLESS, nameof(FrictionFactorAtTop)), SearchableProperty(), StatisticalProperty()]
        public double FrictionFactorAtTop
        {
            get
            {
                return this._frictionFactorAtTop;
            }
            set
            {
                if (this._frictionFactorAtTop != value)
                {
                    double oldValue = this._frictionFactorAtTop;
                    this._frictionFactorAtTop = value;
                    this.RaisePropertyChanged("FrictionFactorAtTop", oldValue, value);
                }
            }
        }

        /// <summary>
        /// A length that restoreDefaults sets from 5.0 through units.convert_length. ConvertToUnit
        /// rescales it as a length.
        /// </summary>
        [DisplayName("Reference Depth"), DisplayProperty("Reference Depth", "[0.0,inf)", Unit.UnitType.LENGTH, nameof(FrictionFactorReferenceDepth)), SearchableProperty(), StatisticalProperty()]
        public double FrictionFactorReferenceDepth
        {
            get
            {
                return this._frictionFactorReferenceDepth;
            }
            set
            {
                if (this._frictionFactorReferenceDepth != value)
                {
                    double oldValue = this._frictionFactorReferenceDepth;
                    this._frictionFactorReferenceDepth = value;
                    this.RaisePropertyChanged("FrictionFactorReferenceDepth", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Unitless factor that restoreDefaults sets to 0.5. It is not converted between unit
        /// systems.
        /// </summary>
        [DisplayName("Friction Factor at Reference Depth"), DisplayProperty("Friction Factor at Reference Depth", "[0.0,inf)", Unit.UnitType.UNITLESS, nameof(FrictionFactorAtReferenceDepth)), SearchableProperty(), StatisticalProperty()]
        public double FrictionFactorAtReferenceDepth
        {
            get
            {
                return this._frictionFactorAtReferenceDepth;
            }
            set
            {
                if (this._frictionFactorAtReferenceDepth != value)
                {
                    double oldValue = this._frictionFactorAtReferenceDepth;
                    this._frictionFactorAtReferenceDepth = value;
                    this.RaisePropertyChanged("FrictionFactorAtReferenceDepth", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Selects which interface inputs GetPulloutStrippingTree lists. restoreDefaults sets
        /// FRICTION_ANGLE_AND_COHESION, which shows ShearStrengthModel, Adhesion and FrictionAngle.
        /// </summary>
        [DisplayName("Input Type"), ComboProperty(typeof(GeosyntheticShearStrengthInputType)), DisplayProperty("Input Type", "ShearStrengthInputType"), SearchableProperty(), ResettingProperty()]
        public GeosyntheticShearStrengthInputType ShearStrengthInputType
        {
            get
            {
                return this._shearStrengthInputType;
            }
            set
            {
                if (this._shearStrengthInputType != value)
                {
                    GeosyntheticShearStrengthInputType oldValue = this._shearStrengthInputType;
                    this._shearStrengthInputType = value;
                    this.RaisePropertyChanged("ShearStrengthInputType", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Consulted only when ShearStrengthInputType is FRICTION_FACTOR. restoreDefaults sets
        /// CONSTANT, which lists FrictionFactor alone.
        /// </summary>
        [DisplayName("Friction Factor Function Type"), ComboProperty(typeof(GeosyntheticFrictionFactorFunctionType)), DisplayProperty("Friction Factor Function Type", "FrictionFactorFunctionType"), SearchableProperty(), ResettingProperty()]
        public GeosyntheticFrictionFactorFunctionType FrictionFactorFunctionType
        {
            get
            {
                return this._frictionFactorFunctionType;
            }
            set
            {
                if (this._frictionFactorFunctionType != value)
                {
                    GeosyntheticFrictionFactorFunctionType oldValue = this._frictionFactorFunctionType;
                    this._frictionFactorFunctionType = value;
                    this.RaisePropertyChanged("FrictionFactorFunctionType", oldValue, value);
                }
            }
        }

        #endregion

        #endregion

        #region Framework methods

        /// <summary>
        /// Returns a new GeoTextile built by the copy constructor. Its content is exactly what
        /// copyFrom copies.
        /// </summary>
        public override Bolt clone()
        {
            return new GeoTextile(this);
        }

        /// <summary>
        /// Values with a physical unit go through the given units object's convert methods. Angles,
        /// percentages, flags and factors are set as plain numbers. Every value is set through its
        /// property, so each one that changes raises a notification.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            this.ForceOrientation = BoltForceOrientation.PERPENDICULAR;
            this.Adhesion = units.convert_pressure(0.005, 4);
            this.FrictionAngle = 40.0;
            this.StripCoverage = 100.0;
            this.TensileStrengthMax = units.convert_force_per_length(0.04, 4);
            // Minimum and maximum tensile strength start equal. Because of the shared field,
            // LongTermStrengthMin and AllowableStrengthMin also read this value.
            this.TensileStrengthMin = units.convert_force_per_length(0.04, 4);
            this.ShearStrengthModel = BoltShearStrengthModel.LINEAR;
            this.ZeroStrengthInCompression = true;

            this.MaterialDependent = false;
            this.IgnoreOtherPartialFactors = true;
            this.AnisoModel = GeotextileAnistropicModel.LINEAR;

            // The common-type strings are reset to empty, not null. toXML therefore writes them as
            // they are rather than writing the null marker.
            this.CommonType = string.Empty;
            this.ShortCommonType = string.Empty;
            this.CommonTypeTooltip = string.Empty;
            this.CriticalAngle = 75.0;

            this.Creep = 1.1;
            this.Deterioration = 1.1;
            this.Installation = 1.1;
            this.FactorOfSafety = 1.1;
            this.LongTermStrength = units.convert_force_per_length(0.04, 4);
            this.AllowableStrength = units.convert_force_per_length(0.04, 4);
            this.Chem = 0.0;
            this.Extrap = 0.0;
            this.Weather = 1.0;
            this.Connections = 4.0;
            this.DefineCustomManufacturerFactors = false;

            this.ConstantConnectionStrength = units.convert_force_per_length(0.04, 4);
            this.ConnectionStrengthInput = GeosyntheticConnectionStrengthInput.CONSTANT;
            this.MaterialUnitWeight = units.convert_unit_weight(0.02, 4);
            this.ReferenceElevation = 0.0;
            // A new list of five blank points replaces the old one. Any list reference held
            // elsewhere keeps its old content.
            this.depth_dependent_strengths = new List<DepthDependentPoint>();
            for (int i = 0; i < DEFAULT_NUM_DATA_POINTS; i++)
            {
                this.depth_dependent_strengths.Add(new DepthDependentPoint());
            }

            this.ShearStrengthInputType = GeosyntheticShearStrengthInputType.FRICTION_ANGLE_AND_COHESION;
            this.CoefficientOfInteraction = 0.67;
            this.FrictionFactorFunctionType = GeosyntheticFrictionFactorFunctionType.CONSTANT;
            this.FrictionFactor = 0.4;
            this.FrictionFactorAtTop = 1.0;
            this.FrictionFactorReferenceElevation = units.convert_length(20.0, 4);
            this.FrictionFactorAtReferenceDepth = 0.5;
            this.FrictionFactorReferenceDepth = units.convert_length(5.0, 4);
        }

        #region IO Methods

        /// <summary>
        /// Writes each field as a named item on xBoltType and returns the same element. The keys
        /// must match those fromXML reads, because a key missing on load falls back to the object's
        /// current value.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(this._forceOrientation));
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.GEOTEXTILE));
            xBoltType.Item("Adhesion", this._adhesion);
            xBoltType.Item("FrictionAngle", this._frictionAngle);
            xBoltType.Item("StripCoverage", this._stripCoverage);
            xBoltType.Item("TensileStrength", this._tensileStrengthMax);
            xBoltType.Item("TensileStrengthMin", this._tensileStrengthMin);
            xBoltType.Item("CriticalAngle", this._criticalAngle);
            xBoltType.Item("AnisoModel", EnumViewConverter.GetEnumFileLabel(this._anisoModel));
            xBoltType.Item("ShearStrengthModel", EnumViewConverter.GetEnumFileLabel(this._shearStrengthModel));

            xBoltType.Item("MaterialDependent", this._materialDependent);
            xBoltType.Item("IgnoreOtherPartialFactors", this._ignoreOtherPartialFactors);
            xBoltType.Item("ZeroStrengthInCompression", this._zeroStrengthInCompression);
            // A null CommonType is written as one fixed marker string for all three common-type
            // keys. fromXML compares the CommonType item against the same literal to restore the
            // nulls, so both literals must stay identical.
            if (CommonType == null)
            {
                xBoltType.Item("CommonType", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                xBoltType.Item("ShortCommonType", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                xBoltType.Item("CommonTypeTooltip", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                xBoltType.Item("CommonType", this._commonType);
                xBoltType.Item("ShortCommonType", this._shortCommonType);
                xBoltType.Item("CommonTypeTooltip", this._commonTypeTooltip);
            }
            xBoltType.Item("Creep", this._creep);
            xBoltType.Item("Installation", this._installation);
            xBoltType.Item("Deterioration", this._deterioration);
            xBoltType.Item("FactorOfSafety", this._factor_of_safety);
            xBoltType.Item("LongTermStrength", this._long_term_strength);
            xBoltType.Item("AllowableStrength", this._allowable_strength);
            xBoltType.Item("Chem", this._chem);
            xBoltType.Item("Connections", this._connections);
            xBoltType.Item("Extrap", this._extrap);
            xBoltType.Item("Weather", this._weather);
            xBoltType.Item("DefineCustomManufacturerFactors", this._defineCustomFactors);

            xBoltType.Item("ConnectionStrengthInput", EnumViewConverter.GetEnumFileLabel(this._connectionStrengthInput));
            xBoltType.Item("ConstantConnectionStrength", this._constantConnectionStrength);
            xBoltType.Item("MaterialUnitWeight", this._matUnitWeight);
            xBoltType.Item("ReferenceElevation", this._referenceElevation);
            // The count is written even when it is zero. The nested DepthDependentStrengthList
            // element appears only for a non-empty list, with one one_dds child per point in list
            // order.
            xBoltType.Item("DepthDependentStrengthCount", this.depth_dependent_strengths.Count);
            if (this.depth_dependent_strengths.Count > 0)
            {
                XObjectElement xDepthDependentStrengths = new XObjectElement("DepthDependentStrengthList", typeof(List<DepthDependentPoint>));
                foreach (DepthDependentPoint dependentPoint in this.depth_dependent_strengths)
                {
                    xDepthDependentStrengths.Add(dependentPoint.toXML(new XObjectElement("one_dds", dependentPoint.GetType()), xDoc));
                }
                xBoltType.Add(xDepthDependentStrengths);
            }

            xBoltType.Item("ShearStrengthInputType", EnumViewConverter.GetEnumFileLabel(this._shearStrengthInputType));
            xBoltType.Item("CoefficientOfInteraction", this._coefficientOfInteraction);
            xBoltType.Item("FrictionFactor", this._frictionFactor);
            xBoltType.Item("FrictionFactorFunctionType", EnumViewConverter.GetEnumFileLabel(this._frictionFactorFunctionType));
            xBoltType.Item("FrictionFactorAtTop", this._frictionFactorAtTop);
            xBoltType.Item("FrictionFactorAtReferenceDepth", this._frictionFactorAtReferenceDepth);
            xBoltType.Item("FrictionFactorReferenceElevation", this._frictionFactorReferenceElevation);
            xBoltType.Item("FrictionFactorReferenceDepth", this._frictionFactorReferenceDepth);

            // statistical properties tree
            xBoltType.Add(this.propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", this.propStatsMap.GetType()), xDoc, "boltTypeData"));
            // The statistics map goes into a boltTypeStatsMap child using the boltTypeData tag,
            // and fromXML passes the same tag when reading it back.
            return xBoltType;
        }

        /// <summary>
        /// Reads each key with the current field as the fallback. Keys absent from a file, such as
        /// properties added after that file was written, keep the values the object already has.
        /// </summary>
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // ForceOrientation is the one item that falls back to PERPENDICULAR rather than the
            // current value when its key is missing.
            BoltForceOrientation tmpForceOrientation = BoltForceOrientation.PERPENDICULAR;
            string forceOrientationLabel = xBoltType.Item(nameof(ForceOrientation), EnumViewConverter.GetEnumFileLabel(tmpForceOrientation));
            this.ForceOrientation = (BoltForceOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltForceOrientation), forceOrientationLabel);

            this.Adhesion = xBoltType.Item("Adhesion", this._adhesion);
            this.FrictionAngle = xBoltType.Item("FrictionAngle", this._frictionAngle);
            this.StripCoverage = xBoltType.Item("StripCoverage", this._stripCoverage);
            this.TensileStrengthMax = xBoltType.Item("TensileStrength", this._tensileStrengthMax);
            this.TensileStrengthMin = xBoltType.Item("TensileStrengthMin", this._tensileStrengthMin);
            // Only the CommonType item is checked for the marker. When it matches, all three
            // common-type strings become null together.
            if (xBoltType.Item("CommonType", this._commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                this.CommonType = null;
                this.ShortCommonType = null;
                this.CommonTypeTooltip = null;
            }
            else
            {
                this.CommonType = xBoltType.Item("CommonType", this._commonType);
                this.ShortCommonType = xBoltType.Item("ShortCommonType", this._shortCommonType);
                this.CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", this._commonTypeTooltip);
            }
            this.Creep = xBoltType.Item("Creep", this._creep);
            this.Installation = xBoltType.Item("Installation", this._installation);
            this.Deterioration = xBoltType.Item("Deterioration", this._deterioration);
            this.FactorOfSafety = xBoltType.Item("FactorOfSafety", this._factor_of_safety);
            this.LongTermStrength = xBoltType.Item("LongTermStrength", this._long_term_strength);
            this.AllowableStrength = xBoltType.Item("AllowableStrength", this._allowable_strength);
            this.Chem = xBoltType.Item("Chem", this._chem);
            this.Connections = xBoltType.Item("Connections", this._connections);
            this.Extrap = xBoltType.Item("Extrap", this._extrap);
            this.Weather = xBoltType.Item("Weather", this._weather);
            this.DefineCustomManufacturerFactors = xBoltType.Item("DefineCustomManufacturerFactors", this._defineCustomFactors);

            //read in new properties
            if (xDoc.getVersionMetadata("SLIDE_FILE_VERSION") < 2.009)
            {
                // Files whose SLIDE_FILE_VERSION metadata is below 2.009 get the minimum tensile
                // strength overwritten with the maximum just read. This relies on TensileStrength
                // being read first. For example, such a file with TensileStrength 0.04 ends with a
                // minimum of 0.04, whatever TensileStrengthMin item it holds.
                this.TensileStrengthMin = this._tensileStrengthMax;
            }
            // The enums travel as file labels. Each one is read with the current value's label as
            // the fallback and turned back into a value through EnumViewConverter.
            this.CriticalAngle = xBoltType.Item("CriticalAngle", this._criticalAngle);
            //anisomodel
            string anisoModelLabel = xBoltType.Item("AnisoModel", EnumViewConverter.GetEnumFileLabel(this._anisoModel));
            this.AnisoModel = (GeotextileAnistropicModel)EnumViewConverter.GetEnumValueFromFileLabel(typeof(GeotextileAnistropicModel), anisoModelLabel);
            //shearStrengthModel
            string shearStrengthModelLabel = xBoltType.Item("ShearStrengthModel", EnumViewConverter.GetEnumFileLabel(this._shearStrengthModel));
            this.ShearStrengthModel = (BoltShearStrengthModel)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltShearStrengthModel), shearStrengthModelLabel);

            this.MaterialDependent = xBoltType.Item("MaterialDependent", this._materialDependent);
            this.IgnoreOtherPartialFactors = xBoltType.Item("IgnoreOtherPartialFactors", this._ignoreOtherPartialFactors);
            this.ZeroStrengthInCompression = xBoltType.Item("ZeroStrengthInCompression", this._zeroStrengthInCompression);
            string strengthInputTypeLabel = xBoltType.Item("ConnectionStrengthInput", EnumViewConverter.GetEnumFileLabel(this._connectionStrengthInput));
            this.ConnectionStrengthInput = (GeosyntheticConnectionStrengthInput)EnumViewConverter.GetEnumValueFromFileLabel(typeof(GeosyntheticConnectionStrengthInput), strengthInputTypeLabel);
            this.ConstantConnectionStrength = xBoltType.Item("ConstantConnectionStrength", this._constantConnectionStrength);
            this.MaterialUnitWeight = xBoltType.Item("MaterialUnitWeight", this._matUnitWeight);
            this.ReferenceElevation = xBoltType.Item("ReferenceElevation", this._referenceElevation);
            int depthDependentCount = xBoltType.Item("DepthDependentStrengthCount", 0);
            // When the list element exists, the current list is cleared and refilled with one
            // DepthDependentPoint per child element, so the points come from the children. When
            // the element is absent, for example because the saved list was empty, the current
            // list is kept as it is.
            XObjectElement xDepthDependentStrengths = xBoltType.ObjectElement("DepthDependentStrengthList");
            if (xDepthDependentStrengths != null)
            {
                // Clear and Add work on the list in place, so any holder of the same list
                // reference sees the loaded points.
                this.depth_dependent_strengths.Clear();
                foreach (XObjectElement xDds in xDepthDependentStrengths.ObjectElements())
                {
                    DepthDependentPoint dds = new DepthDependentPoint();
                    dds.fromXML(xDds, xDoc);
                    this.depth_dependent_strengths.Add(dds);
                }
            }
            string shearStrengthInputTypeLabel = xBoltType.Item("ShearStrengthInputType", EnumViewConverter.GetEnumFileLabel(this._shearStrengthInputType));
            this.ShearStrengthInputType = (GeosyntheticShearStrengthInputType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(GeosyntheticShearStrengthInputType), shearStrengthInputTypeLabel);
            this.CoefficientOfInteraction = xBoltType.Item("CoefficientOfInteraction", this._coefficientOfInteraction);
            this.FrictionFactor = xBoltType.Item("FrictionFactor", this._frictionFactor);
            string frictionFactorFunctionTypeLabel = xBoltType.Item("FrictionFactorFunctionType", EnumViewConverter.GetEnumFileLabel(this._frictionFactorFunctionType));
            this.FrictionFactorFunctionType = (GeosyntheticFrictionFactorFunctionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(GeosyntheticFrictionFactorFunctionType), frictionFactorFunctionTypeLabel);
            this.FrictionFactorAtTop = xBoltType.Item("FrictionFactorAtTop", this._frictionFactorAtTop);
            this.FrictionFactorAtReferenceDepth = xBoltType.Item("FrictionFactorAtReferenceDepth", this._frictionFactorAtReferenceDepth);
            this.FrictionFactorReferenceElevation = xBoltType.Item("FrictionFactorReferenceElevation", this._frictionFactorReferenceElevation);
            this.FrictionFactorReferenceDepth = xBoltType.Item("FrictionFactorReferenceDepth", this._frictionFactorReferenceDepth);

            //read in statistical properties
            XObjectElement xDepthStatsMap = xBoltType.ObjectElement("boltTypeStatsMap");
            // The statistics map is read only when its element is present. Otherwise the existing
            // map stays unchanged.
            if (xDepthStatsMap != null)
            {
                this.propStatsMap.fromXML(xDepthStatsMap, xDoc, "boltTypeData");
            }
        }

        /// <summary>
        /// Runs the base conversion first, then rescales each value that has a unit type through
        /// Units.SpecialConversions, passing 3 as the last argument each time. Angles, percentages
        /// and unitless factors are left as they are. The setters raise notifications for the
        /// values that change.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            this.Adhesion = Units.SpecialConversions(this._adhesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            this.TensileStrengthMax = Units.SpecialConversions(this._tensileStrengthMax, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            this.TensileStrengthMin = Units.SpecialConversions(this._tensileStrengthMin, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            this.ConstantConnectionStrength = Units.SpecialConversions(this._constantConnectionStrength, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            this.LongTermStrength = Units.SpecialConversions(this._long_term_strength, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            this.AllowableStrength = Units.SpecialConversions(this._allowable_strength, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
            this.ReferenceElevation = Units.SpecialConversions(this._referenceElevation, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            this.MaterialUnitWeight = Units.SpecialConversions(this._matUnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
            this.FrictionFactorReferenceElevation = Units.SpecialConversions(this._frictionFactorReferenceElevation, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            this.FrictionFactorReferenceDepth = Units.SpecialConversions(this._frictionFactorReferenceDepth, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
        }

        #endregion

        #region RFCProperties Methods
        /// <summary>
        /// Builds the general property tree. The root gets ForceOrientation and, when set,
        /// ShortCommonType. Beneath it come StripCoverage under Spacing, a pair of strengths under
        /// Tensile chosen by active, and ZeroStrengthInCompression under Properties.
        /// </summary>
        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            RFCPropertyTree mainTree = new RFCPropertyTree(this);
            // ShortCommonType is added only when it is not null, empty or whitespace and is not
            // the literal None. An empty string, as set by restoreDefaults, is therefore hidden.
            mainTree.AddNodeToRoot(nameof(ForceOrientation), eRFCPropertyTreeFilters.NONE);

            //if short common type isn't null, whitespace, or none, display it
            if (!string.IsNullOrWhiteSpace(ShortCommonType) && ShortCommonType != "None")
                mainTree.AddNodeToRoot(nameof(ShortCommonType), eRFCPropertyTreeFilters.NONE);

            //spacing
            var parentNodeIndexSpacing = mainTree.AddNodeToRoot("Spacing", eRFCPropertyTreeFilters.NONE);
            mainTree.AddNodeAsChild(parentNodeIndexSpacing, nameof(StripCoverage), eRFCPropertyTreeFilters.NONE);

            //Tensile
            var parentNodeIndexTensile = mainTree.AddNodeToRoot("Tensile", eRFCPropertyTreeFilters.NONE);

            // With active true the allowable pair is listed, otherwise the long-term pair. Both
            // minimum entries read _tensileStrengthMin, so either choice shows the same minimum
            // value.
            if (active)
            {
                mainTree.AddNodeAsChild(parentNodeIndexTensile, nameof(AllowableStrength), eRFCPropertyTreeFilters.NONE);
                mainTree.AddNodeAsChild(parentNodeIndexTensile, nameof(AllowableStrengthMin), eRFCPropertyTreeFilters.NONE);
            }
            else
            {
                mainTree.AddNodeAsChild(parentNodeIndexTensile, nameof(LongTermStrength), eRFCPropertyTreeFilters.NONE);
                mainTree.AddNodeAsChild(parentNodeIndexTensile, nameof(LongTermStrengthMin), eRFCPropertyTreeFilters.NONE);
            }

            //Behavior properties
            var parentNodeIndexProperties = mainTree.AddNodeToRoot("Properties", eRFCPropertyTreeFilters.NONE);
            mainTree.AddNodeAsChild(parentNodeIndexProperties, nameof(ZeroStrengthInCompression), eRFCPropertyTreeFilters.NONE);
            
            return mainTree;
        }

        /// <summary>
        /// Lists the interface shear inputs that apply to the current ShearStrengthInputType. It
        /// then adds AnisoModel, CriticalAngle when the model needs it, and MaterialDependent. The
        /// tree reflects the selector values at the time of the call.
        /// </summary>
        public RFCPropertyTree GetPulloutStrippingTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            // Shear strength interface parameters:
            var parentNodeIndexShearStrength = tree.AddNodeToRoot("Shear Strength of Interface", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(ShearStrengthInputType), eRFCPropertyTreeFilters.NONE);
            // For example, FRICTION_FACTOR with CONSTANT lists FrictionFactorFunctionType and
            // FrictionFactor, while COEFFICIENT_OF_INTERATION lists only CoefficientOfInteraction
            // after the type selector.
            switch (this.ShearStrengthInputType)
            {
                case GeosyntheticShearStrengthInputType.FRICTION_ANGLE_AND_COHESION:
                    tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(ShearStrengthModel), eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(Adhesion), eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(FrictionAngle), eRFCPropertyTreeFilters.NONE);
                    break;
                case GeosyntheticShearStrengthInputType.COEFFICIENT_OF_INTERATION:
                    tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(CoefficientOfInteraction), eRFCPropertyTreeFilters.NONE);
                    break;
                case GeosyntheticShearStrengthInputType.FRICTION_FACTOR:
                    tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(FrictionFactorFunctionType), eRFCPropertyTreeFilters.NONE);
                    switch (this.FrictionFactorFunctionType)
                    {
                        case GeosyntheticFrictionFactorFunctionType.CONSTANT:
                            tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(FrictionFactor), eRFCPropertyTreeFilters.NONE);
                            break;
                        // Any function type other than CONSTANT, including FDEPTH and any unknown
                        // value, shows the four reference-point entries.
                        case GeosyntheticFrictionFactorFunctionType.FDEPTH:
                        default:
                            tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(FrictionFactorReferenceElevation), eRFCPropertyTreeFilters.NONE);
                            tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(FrictionFactorAtTop), eRFCPropertyTreeFilters.NONE);
                            tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(FrictionFactorReferenceDepth), eRFCPropertyTreeFilters.NONE);
                            tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(FrictionFactorAtReferenceDepth), eRFCPropertyTreeFilters.NONE);
                            break;
                    }
                    break;
                // An input type that matches none of the cases adds no shear inputs beyond the
                // ShearStrengthInputType entry itself.
                default:
                    break;
            }

            // AnisoModel and MaterialDependent are added whatever the input type. With the default
            // LINEAR model, no CriticalAngle entry follows.
            tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(AnisoModel), eRFCPropertyTreeFilters.NONE);
            if (AnisoModel == GeotextileAnistropicModel.CRITICAL_ANGLE
                || AnisoModel == GeotextileAnistropicModel.LINEAR_CRITICAL_ANGLE)
            {
                tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(CriticalAngle), eRFCPropertyTreeFilters.NONE);
            }

            tree.AddNodeAsChild(parentNodeIndexShearStrength, nameof(MaterialDependent), eRFCPropertyTreeFilters.NONE);

            return tree;
        }

        /// <summary>
        /// Builds a single Design Factors node with only the custom manufacturer factor toggle
        /// beneath it. The individual factors are not listed in this tree.
        /// </summary>
        public RFCPropertyTree GetDesignFactorTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            var parentIndex1 = tree.AddNodeToRoot("Design Factors", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeAsChild(parentIndex1, nameof(DefineCustomManufacturerFactors), eRFCPropertyTreeFilters.NONE);
            return tree;
        }
        #endregion
        #endregion
    }
}
