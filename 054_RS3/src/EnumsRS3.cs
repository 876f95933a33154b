/*
 * Defines the option and model enumerations used across RS3. Most members carry display text
 * through Description, or through DescriptionWithFileLabel, whose second string is a space-free
 * label. Browsable(false) marks members that are kept out of lists built from browsable members
 * only. Several enums end with a count member (NUM_... or ...Size); because their values run from
 * 0 without gaps, that member's value equals the number of members before it. Where values are
 * implicit, a member's position fixes its integer, so inserting or reordering members changes the
 * number every later name maps to.
 */
namespace RS3
{
    /// <summary>
    /// Members get implicit values 0 and 1, and each display text equals its member name.
    /// </summary>
    public enum DepthRadial
    {
        [System.ComponentModel.Description("Depth")]Depth,
        [System.ComponentModel.Description("Radial")]Radial
    }

    /// <summary>
    /// Values are explicit, so default(BulgeType), which is 0, is the 25 mm member rather than an
    /// unset state.
    /// </summary>
    public enum BulgeType
    {
        [System.ComponentModel.Description("25 mm Garford Bulb")]
        twentyfive_GARFORD_BULB = 0,//Remember, if index start no longer at 0, unsafe code in ShellLib_BoltTypes.cpp does not work

        /// <summary>
        /// The values stay contiguous from 0; a new member would continue at 2 to keep that.
        /// </summary>
        [System.ComponentModel.Description("21 mm Nut Case")]
        twentyone_NUT_CASE = 1,
    }

    /// <summary>
    /// NONE is 0, so a field of this type that was never assigned reads as NONE.
    /// </summary>
    public enum CapType
    {
        [System.ComponentModel.Description("None")]NONE = 0,
        [System.ComponentModel.Description("Vertical")]VERTICAL = 1,
        [System.ComponentModel.Description("Elliptical")]ELLIPTICAL = 2
    }

    /// <summary>
    /// This enum has no description attributes and is used only through its integer values, 0 to 3
    /// plus the count. The count member's 4 equals the number of dependencies listed before it.
    /// </summary>
    public enum DatumDependencyIndex
    {
        YOUNGS_MODULUS = 0, //always have datum dependency
        COHESION = 1, //Optional to have c dependency
        FRICTION_ANGLE = 2, //Optional to have \phi dependency
        UNLOADING_YOUNGS_MODULUS = 3, //Optional to have unloading-reloading modulus dependency
        NUM_DATA_DEPENDENCY = 4 //Total available data dependency
    }

    /// <summary>
    /// Values 0 to 5 are explicit, and None counts as a member like any other type.
    /// </summary>
    public enum DynamicBCType
    {
        [System.ComponentModel.Description("None")]None = 0,
        [System.ComponentModel.Description("Absorb")]Absorb = 1,
        [System.ComponentModel.Description("Transmit")]Transmit = 2,
        [System.ComponentModel.Description("Damper")]Damper = 3,
        [System.ComponentModel.Description("Nodal Mass")]NodalMass = 4,
        [System.ComponentModel.Description("Hydro Mass")]HydroMass = 5,
        /// <summary>
        /// This member has no description and implicitly takes 6, which is the number of members
        /// above it, None included.
        /// </summary>
        DynamicBCTypeSize
    }

    /// <summary>
    /// DistributedForce displays as "Force", so the display text does not always match the member
    /// name. Look members up by value or name, not by text.
    /// </summary>
    public enum DynamicLoadType
    {
        [System.ComponentModel.Description("None")]None = 0,
        [System.ComponentModel.Description("Line Force")]LineForce = 1,
        [System.ComponentModel.Description("Force")]DistributedForce = 2,
        [System.ComponentModel.Description("Displacement")]Displacement = 3,
        [System.ComponentModel.Description("Velocity")]Velocity = 4,
        [System.ComponentModel.Description("Acceleration")]Acceleration = 5,
        /// <summary>
        /// This member implicitly takes 6, the count of the members above it.
        /// </summary>
        DynamicLoadSize
    }

    /// <summary>
    /// NOTE, this enumeration has a direct counter part in ShellLibInteropInterface.h. This means,
    /// if pining is added at somepoint in the future, multiple enumeration list for pining
    /// need to be added to ShellLibInteropInterface.h
    /// </summary>
    public enum JointSlipCriterionType
    {
        /// <summary>
        /// No values are explicit, so MOHR_COULOMB is 0, BARTON_BANDIS is 1 and HYPERBOLIC_SIMPLE
        /// is 2. Inserting a member shifts every later value and the count.
        /// </summary>
        [System.ComponentModel.Description("Mohr Coulomb")]MOHR_COULOMB,
        [System.ComponentModel.Description("Barton Bandis")]BARTON_BANDIS,
        [System.ComponentModel.Description("Simple Hyperbolic")]HYPERBOLIC_SIMPLE,
        /// <summary>
        /// This member is 3, the number of criteria before it, and it has no display text.
        /// </summary>
        NUM_SLIP_CRITERION
    }

    ///Please Follow the exact order in .h file
    public enum MaterialStiffnessType
    {
        /// <summary>
        /// The numbering is explicit and gapless from 0 to 17. Each DescriptionWithFileLabel pairs
        /// the display text with a label that has its spaces and punctuation removed, for example
        /// "Duncan-Chang Hyperbolic" and "DuncanChangHyperbolic".
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("Linear Isotropic", "LinearIsotropic")] ISOTROPIC = 0,
        [LORRAVIA.DescriptionWithFileLabel("Transversely Isotropic", "TransverselyIsotropic")] TRANSVERSELY_ISOTROPIC = 1,
        [LORRAVIA.DescriptionWithFileLabel("Orthotropic", "Orthotropic")] ORTHOTROPIC = 2,
        [LORRAVIA.DescriptionWithFileLabel("Duncan-Chang Hyperbolic", "DuncanChangHyperbolic")] DUNCAN_CHANG_HYPERBOLIC = 3,
        [LORRAVIA.DescriptionWithFileLabel("Non-linear Isotropic", "NonlinearIsotropic")] NON_LINEAR_ISOTROPIC = 4,
        /// <summary>
        /// From CUSTOM onward every stiffness member is Browsable(false). Only ISOTROPIC through
        /// NON_LINEAR_ISOTROPIC, values 0 to 4, remain browsable.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("Custom", "Custom")][System.ComponentModel.Browsable(false)] CUSTOM = 5,
        [LORRAVIA.DescriptionWithFileLabel("Isotropic For Cam-Clay Strength", "IsotropicForCamClayStrength")] [System.ComponentModel.Browsable(false)] ISOTROPIC_FOR_CAMCLAY_STRENGTH = 6, //Only reserved for CamClay Strength Model
        [LORRAVIA.DescriptionWithFileLabel("Manzari And Dafalias Stiffness", "ManzariAndDafaliasStiffness")] [System.ComponentModel.Browsable(false)] MANZARI_AND_DAFALIAS_STIFFNESS = 7,
        [LORRAVIA.DescriptionWithFileLabel("ChSoil Stiffness", "ChSoilStiffness")] [System.ComponentModel.Browsable(false)] CH_SOIL_STIFFNESS = 8,
        [LORRAVIA.DescriptionWithFileLabel("CySoil Stiffness", "CySoilStiffness")] [System.ComponentModel.Browsable(false)] CY_SOIL_STIFFNESS = 9,
        [LORRAVIA.DescriptionWithFileLabel("Double Yield Stiffness", "DoubleYieldStiffness")] [System.ComponentModel.Browsable(false)] DOUBLE_YIELD_STIFFNESS = 10,
        [LORRAVIA.DescriptionWithFileLabel("Hardening Soil Stiffness", "HardeningSoilStiffness")] [System.ComponentModel.Browsable(false)] HARDENING_SOIL_STIFFNESS = 11,
        [LORRAVIA.DescriptionWithFileLabel("Hardening Soil Stiffness with Small Strain", "HardeningSoilStiffnessSmallStrain")] [System.ComponentModel.Browsable(false)] HARDENING_SOIL_STIFFNESS_SMALL_STRAIN = 12,
        [LORRAVIA.DescriptionWithFileLabel("Soft Soil Stiffness", "SoftSoilStiffness")] [System.ComponentModel.Browsable(false)] SOFT_SOIL = 13,
        [LORRAVIA.DescriptionWithFileLabel("Soft Soil Creep Stiffness", "SoftSoilStiffnessCreep")] [System.ComponentModel.Browsable(false)] SOFT_SOIL_CREEP = 14,
        [LORRAVIA.DescriptionWithFileLabel("Swelling Rock Stiffness", "SwellingRockStiffness")] [System.ComponentModel.Browsable(false)] SWELLING_ROCK = 15,
        [LORRAVIA.DescriptionWithFileLabel("NorSand Stiffness", "NorSandStiffness")][System.ComponentModel.Browsable(false)] NORSAND_STIFFNESS = 16,
        [LORRAVIA.DescriptionWithFileLabel("Barcelona Basic Stiffness", "BarcelonaBasicStiffness")][System.ComponentModel.Browsable(false)] BARCELONA_BASIC = 17,
        /// <summary>
        /// At 18 this member equals the number of stiffness types, 0 to 17. It has no
        /// DescriptionWithFileLabel, so code that reads that attribute from every member must allow
        /// for it missing.
        /// </summary>
        [System.ComponentModel.Browsable(false)] NUM_STIFFNESS_TYPES = 18
    }

    ///Please Follow the exact order in .h file
    public enum MaterialStrengthType
    {
        /// <summary>
        /// GroupedComboSectionAttribute gives each member a section name, and sections do not
        /// follow numeric order. For example, DISCRETE_FUNCTION (6) is in "Elastic/Plastic" while
        /// its neighbours 5 and 7 are in "Softening/Hardening". Grouping therefore has to come from
        /// the attribute, not from value ranges.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("Mohr Coulomb", "MohrCoulomb")] [LORRAVIA.GroupedComboSectionAttribute("Elastic/Plastic")] MOHR_COULOMB = 0,
        [LORRAVIA.DescriptionWithFileLabel("Hoek-Brown", "HoekBrown")] [LORRAVIA.GroupedComboSectionAttribute("Elastic/Plastic")] HOEK_BROWN = 1,
        [LORRAVIA.DescriptionWithFileLabel("Drucker-Prager", "DruckerPrager")] [LORRAVIA.GroupedComboSectionAttribute("Elastic/Plastic")] DRUCKER_PRAGER = 2,
        [LORRAVIA.DescriptionWithFileLabel("Generalized Hoek-Brown", "GeneralizedHoekBrown")] [LORRAVIA.GroupedComboSectionAttribute("Elastic/Plastic")] GENERALIZED_HOEK_BROWN = 3,
        [LORRAVIA.DescriptionWithFileLabel("Cam-Clay", "CamClay")] [LORRAVIA.GroupedComboSectionAttribute("Softening/Hardening")] CAM_CLAY = 4,
        [LORRAVIA.DescriptionWithFileLabel("Modified Cam-Clay", "ModifiedCamClay")] [LORRAVIA.GroupedComboSectionAttribute("Softening/Hardening")] MODIFIED_CAM_CLAY = 5,
        [LORRAVIA.DescriptionWithFileLabel("Discrete Function", "DiscreteFunction")][LORRAVIA.GroupedComboSectionAttribute("Elastic/Plastic")] DISCRETE_FUNCTION = 6,//Joint Strength Model OR Surface Strength Model
        [LORRAVIA.DescriptionWithFileLabel("Mohr Coulomb with Cap", "MohrCoulombwithCap")] [LORRAVIA.GroupedComboSectionAttribute("Softening/Hardening")] MOHR_COULOMB_WITH_CAP = 7,
        [LORRAVIA.DescriptionWithFileLabel("Softening Hardening Model", "SofteningHardeningModel")] [LORRAVIA.GroupedComboSectionAttribute("Softening/Hardening")] SOFTENING_HARDENING_MODEL = 8,
        [LORRAVIA.DescriptionWithFileLabel("Bounding Surface Plasticity", "BoundingSurfacePlasticity")] [LORRAVIA.GroupedComboSectionAttribute("Dynamic")] BOUNDING_SURFACE_PLASTICITY = 9,
        [LORRAVIA.DescriptionWithFileLabel("Manzari and Dafalias", "ManzariandDafalias")] [LORRAVIA.GroupedComboSectionAttribute("Dynamic")] MANZARI_AND_DAFALIAS = 10,
        [LORRAVIA.DescriptionWithFileLabel("Jointed Mohr-Coulomb", "JointedMohrCoulomb")] [LORRAVIA.GroupedComboSectionAttribute("Anisotropic")] JOINTED_MOHR_COULOMB = 11,
        [LORRAVIA.DescriptionWithFileLabel("Jointed Generalized Hoek-Brown", "JointedGeneralizedHoekBrown")] [LORRAVIA.GroupedComboSectionAttribute("Anisotropic")] JOINTED_GENERALIZED_HOEK_BROWN = 12,
        [LORRAVIA.DescriptionWithFileLabel("Barton-Bandis", "BartonBandis")] [LORRAVIA.GroupedComboSectionAttribute("Slide Models")] BARTON_BANDIS = 13,
        [LORRAVIA.DescriptionWithFileLabel("Hyperbolic", "Hyperbolic")] [LORRAVIA.GroupedComboSectionAttribute("Slide Models")] HYPERBOLIC = 14,
        [LORRAVIA.DescriptionWithFileLabel("Power Curve", "PowerCurve")] [LORRAVIA.GroupedComboSectionAttribute("Slide Models")] POWER_CURVE = 15,
        [LORRAVIA.DescriptionWithFileLabel("ChSoil", "ChSoil")] [LORRAVIA.GroupedComboSectionAttribute("FLAC")] CH_SOIL = 16,
        [LORRAVIA.DescriptionWithFileLabel("CySoil", "CySoil")] [LORRAVIA.GroupedComboSectionAttribute("FLAC")] CY_SOIL = 17,
        [LORRAVIA.DescriptionWithFileLabel("Double Yield", "DoubleYield")] [LORRAVIA.GroupedComboSectionAttribute("FLAC")] DOUBLE_YIELD = 18,
        [LORRAVIA.DescriptionWithFileLabel("Hardening Soil", "HardeningSoil")] [LORRAVIA.GroupedComboSectionAttribute("PLAXIS")] HARDENING_SOIL = 19,
        [LORRAVIA.DescriptionWithFileLabel("Hardening Soil with Small Strain Stiffness", "HardeningSoilSmallStrainStiffness")] [LORRAVIA.GroupedComboSectionAttribute("PLAXIS")] HARDENING_SOIL_SMALL_STRAIN_STIFFNESS = 20,
        [LORRAVIA.DescriptionWithFileLabel("Soft Soil", "SoftSoil")] [LORRAVIA.GroupedComboSectionAttribute("PLAXIS")] SOFT_SOIL = 21,
        [LORRAVIA.DescriptionWithFileLabel("Soft Soil Creep", "SoftSoilCreep")] [LORRAVIA.GroupedComboSectionAttribute("PLAXIS")] SOFT_SOIL_CREEP = 22,
        [LORRAVIA.DescriptionWithFileLabel("Swelling Rock", "SwellingRock")] [LORRAVIA.GroupedComboSectionAttribute("PLAXIS")] SWELLING_ROCK = 23,
        /// <summary>
        /// SHANSEP sits at 24 but shares its section with members 13 to 15, 27 and 31. This is
        /// another case where section membership is independent of value.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("SHANSEP", "SHANSEP")] [LORRAVIA.GroupedComboSectionAttribute("Slide Models")] SHANSEP = 24,
        [LORRAVIA.DescriptionWithFileLabel("Barcelona Basic", "BarcelonaBasic")][LORRAVIA.GroupedComboSectionAttribute("Softening/Hardening")] BARCELONA_BASIC = 25,
        [LORRAVIA.DescriptionWithFileLabel("NorSand", "NorSand")][LORRAVIA.GroupedComboSectionAttribute("Softening/Hardening")] NORSAND = 26,
        [LORRAVIA.DescriptionWithFileLabel("Shear/Normal Function", "ShearNormalFunction")] [LORRAVIA.GroupedComboSectionAttribute("Slide Models")] SHEAR_NORMAL_FUNCTION = 27,
        [LORRAVIA.DescriptionWithFileLabel("Snowden Mod.Anisotropic Linear", "SnowdenModAnisotropicLinear")] [LORRAVIA.GroupedComboSectionAttribute("Anisotropic")] SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR = 28,
        [LORRAVIA.DescriptionWithFileLabel("Anisotropic Linear", "AnisotropicLinear")][LORRAVIA.GroupedComboSectionAttribute("Anisotropic")] ANISOTROPIC_LINEAR = 29,
        [LORRAVIA.DescriptionWithFileLabel("Generalized Anisotropic", "GeneralizedAnisotropic")] [LORRAVIA.GroupedComboSectionAttribute("Anisotropic")] GENERALIZED_ANISOTROPIC = 30,
        [LORRAVIA.DescriptionWithFileLabel("Vertical Stress Ratio", "VerticalStressRatio")] [LORRAVIA.GroupedComboSectionAttribute("Slide Models")] VERTICAL_STRESS_RATIO = 31,
        /// <summary>
        /// Members 32 to 34 have an empty display string, a file label, no section attribute, and
        /// are not browsable. Putting both attributes in one bracket with a comma is equivalent to
        /// using separate brackets.
        /// </summary>
        [System.ComponentModel.Browsable(false), LORRAVIA.DescriptionWithFileLabel("", "SnowdenAnisotropicBase")] SNOWDEN_ANISOTROPIC_FUNCTION_BASE = 32,
        [System.ComponentModel.Browsable(false), LORRAVIA.DescriptionWithFileLabel("", "SnowdenAnisotropicJoint")] SNOWDEN_ANISOTROPIC_FUNCTION_JOINT = 33,
        [System.ComponentModel.Browsable(false), LORRAVIA.DescriptionWithFileLabel("", "Finn")]FINN = 34,
        /// <summary>
        /// At 35 this member equals the number of strength types, 0 to 34. It carries neither a
        /// label nor a section.
        /// </summary>
        [System.ComponentModel.Browsable(false)] NUM_STRENGTH_TYPES = 35
    }

    /// <summary>
    /// This enum is internal to the assembly. NEW is explicitly 0 and the rest follow implicitly as
    /// WRITTEN 1, UPDATE 2, REMOVE 3 and INACTIVE 4, so an unassigned state is NEW.
    /// </summary>
    internal enum ElementState
    { 
        NEW = 0,
        WRITTEN,
        UPDATE,
        REMOVE,
        INACTIVE
    }
    /// <summary>
    /// eLoadingState
    /// </summary>
    public enum InitialElementLoading
    {
        /// <summary>
        /// FIELD_STRESS_ONLY is 0, so default(InitialElementLoading) is field stress only, not
        /// NONE.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("Field Stress Only", "FieldStressOnly")] FIELD_STRESS_ONLY = 0,
        [LORRAVIA.DescriptionWithFileLabel("Field Stress & Body Force", "FieldStressBodyForce")]BOTH_FIELD_AND_BODY = 1,
        [LORRAVIA.DescriptionWithFileLabel("Body Force Only", "BodyForceOnly")]BODY_FORCE_ONLY = 2,
        /// <summary>
        /// NONE is the last value, 3, not the zero value.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("None", "None")]NONE = 3
    }

    /// <summary>
    /// The members are implicitly DIP_DIPDIR = 0 and SURFACE = 1.
    /// </summary>
    public enum eAnisotropyDefinition
    {
        /// <summary>
        /// DescriptionAttribute is not localized, Dip/Dip Direction
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("Dip/Dip Direction", "DipDipDirection")]DIP_DIPDIR,
        /// <summary>
        /// DescriptionAttribute is not localized, Surface
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("Surface", "Surface")]SURFACE
    }  

    /// <summary>
    /// Only the first value is explicit, and the rest count up as 1, 2 and 3. There are no
    /// attributes, so these members have no display text.
    /// </summary>
    public enum eAverageTensorStageType
    {
        TENSOR_STAGE = 0,
        TENSOR_REF_STAGE,
        TENSOR_DIF_ALL_DATA,
        TENSOR_DIF_DISPLACE
    }

    /// <summary>
    /// The values are 0, 1 and 2. The trailing comma after the last member is allowed in C# and
    /// adds no member.
    /// </summary>
    public enum eAverageTensorStressType
    {
        TENSOR_TOTAL = 0,
        TENSOR_EFFECTIVE,
        TENSOR_NOT_STRESS,
    }

    /// <summary>
    /// This enum is internal, unlike the public CapType, so it is visible only inside this
    /// assembly.
    /// </summary>
    internal enum eCapHardeningType
    {
        [System.ComponentModel.Description("Tabular")]TABULAR = 0,
        [System.ComponentModel.Description("Exponential")]EXPONENTIAL = 1
    }

    /// <summary>
    /// Values 0 to 2 are explicit, so the default is SUCTION.
    /// </summary>
    public enum SingleEffectiveStressTabularDataType
    {
        [System.ComponentModel.Description("With respect to Suction")]SUCTION = 0,
        [System.ComponentModel.Description("With respect to Degree of Saturation")]DEGREE_OF_SATURATION = 1,
        [System.ComponentModel.Description("With respect to Effective Degree of Saturation")]EFFECTIVE_DEGREE_OF_SATURATION = 2
    }

    /// <summary>
    /// Values 0 to 6 are explicit and gapless. The default is BISHOP, and each member's display
    /// text differs from its name, so display strings cannot be used to recover names.
    /// </summary>
    public enum SingleEffectiveStressType
    {
        [System.ComponentModel.Description("Bishop (1959)")]BISHOP = 0,
        [System.ComponentModel.Description("Tabular Values")]TABULAR = 1,
        [System.ComponentModel.Description("Gudehus (1995)")]GUDEHUS = 2,
        [System.ComponentModel.Description("Khalili (2004)")]KHALILI = 3,
        [System.ComponentModel.Description("Bolzon (1996)")]BOLTZON = 4,
        [System.ComponentModel.Description("Aitchison (1961)")]AITCHISON = 5,
        [System.ComponentModel.Description("Kohgo (1993)")]KOHGO = 6
    }

    /// <summary>
    /// NOTE, this enumeration has a direct counter part in ShellLibInteropInterface.h. This means,
    /// if pining is added at somepoint in the future, multiple enumeration list for pining
    /// need to be added to ShellLibInteropInterface.h
    /// </summary>
    public enum UnloadingStiffnessType
    {
        /// <summary>
        /// Values are implicit, 0 to 3 in this order. Unlike JointSlipCriterionType, which carries
        /// the same header note, this enum has no count member.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("Mean Stress", "MeanStress")]LU_p,
        [LORRAVIA.DescriptionWithFileLabel("Deviatoric Stress", "DeviatoricStress")]LU_q,
        [LORRAVIA.DescriptionWithFileLabel("Volumetric Strain", "VolumetricStrain")]LU_EpsV,
        [LORRAVIA.DescriptionWithFileLabel("Deviatoric Strain", "DeviatoricStrain")]LU_Epqscan
    }

    /// <summary>
    /// NONE is 0, so an unassigned field means no unsaturated behaviour.
    /// </summary>
    public enum UnsaturatedBehaviorType
    {
        [System.ComponentModel.Description("None")] NONE = 0,
        [System.ComponentModel.Description("Single Effective Stress")] SINGLE_EFFECTIVE_STRESS = 1
    }

    /// <summary>
    /// Values are explicit, 0 and 1, and each file label equals its member name.
    /// </summary>
    public enum DrainFunction
    {
        [LORRAVIA.DescriptionWithFileLabel("Wick Drain","WickDrain")] WickDrain = 0,
        [LORRAVIA.DescriptionWithFileLabel("Relief Well","ReliefWell")] ReliefWell = 1
    }

    /// <summary>
    /// Values are explicit, 0 and 1. The default is Pressure, and the labels match the member
    /// names.
    /// </summary>
    public enum WickDrainPressureType
    {
        [LORRAVIA.DescriptionWithFileLabel("Pressure","Pressure")] Pressure = 0,
        [LORRAVIA.DescriptionWithFileLabel("Total Head","TotalHead")] TotalHead = 1
    }
}
