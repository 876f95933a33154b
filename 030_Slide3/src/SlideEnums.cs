/*
 * Declares enumerations for loading, interslice, geotextile, material strength, dependency,
 * anisotropy, function and pile-value choices, along with two small interfaces. Most enum members
 * carry DescriptionWithFileLabelAttribute, which holds a display text and a file label, while
 * FunctionType uses a plain Description instead. Where values are implicit they follow declaration
 * order, so inserting or reordering members changes the integer values. The interfaces declare a
 * resistance tree getter and a set of search-count settings.
 */
using System;
using System.Linq;
using System.ComponentModel;
using LORRAVIA;


namespace Slide3
{
    /// <summary>
    /// Values 0 to 3 are explicit, so members can be reordered without changing their numbers.
    /// </summary>
    public enum InitialElementLoading
    {
        [DescriptionWithFileLabelAttribute("Field Stress Only", "FieldStressOnly")]
        FIELD_STRESS_ONLY = 0,

        [DescriptionWithFileLabelAttribute("Field Stress & Body Force", "FieldStressBodyForce")]
        BOTH_FIELD_AND_BODY = 1,

        [DescriptionWithFileLabelAttribute("Body Force Only", "BodyForceOnly")]
        BODY_FORCE_ONLY = 2,

        [DescriptionWithFileLabelAttribute("None", "None")]
        NONE = 3
    }

    /// <summary>
    /// HALF_SINE takes the implicit value 1.
    /// </summary>
    public enum IntersliceFunctionNames
    {
        [DescriptionWithFileLabelAttribute("Constant", "Constant")]
        CONSTANT = 0,

        [DescriptionWithFileLabelAttribute("Half Sine", "HalfSine")]
        HALF_SINE,

    }

    /// <summary>
    /// Members after LINEAR are numbered implicitly from 1 to 5 in declaration order.
    /// </summary>
    public enum GeotextileAnistropicModel
    {
        [DescriptionWithFileLabelAttribute("Linear", "Linear")]
        LINEAR = 0,

        [DescriptionWithFileLabelAttribute("Cosine-1", "Cosine1")]
        COSINE_1,

        [DescriptionWithFileLabelAttribute("Cosine-2", "Cosine2")]
        COSINE_2,

        [DescriptionWithFileLabelAttribute("Cosine and Sine", "CosineSine")]
        COSINE_SINE,

        [DescriptionWithFileLabelAttribute("Critical Angle", "CriticalAngle")]
        CRITICAL_ANGLE,

        [DescriptionWithFileLabelAttribute("Linear Critical Angle", "LinCriticalAngle")]
        LINEAR_CRITICAL_ANGLE

    }

    /// <summary>
    /// The strength types run from 0 (MOHR_COULOMB) to 17 (CNI), which makes NUM_STRENGTH_TYPES
    /// equal to 18. That last member is a count without an attribute, so a new type has to be added
    /// before it to keep the count correct. load selects materials by DISCRETE_FUNCTION, which has
    /// the value 11.
    /// </summary>
    public enum MaterialStrengthType
    {
        [DescriptionWithFileLabelAttribute("Mohr Coulomb", "MohrCoulomb")]
        MOHR_COULOMB = 0,

        [DescriptionWithFileLabelAttribute("Undrained", "Undrained")]
        UNDRAINED,

        [DescriptionWithFileLabelAttribute("Infinite Strength", "InfiniteStrength")]
        INFINITE_STRENGTH,

        [DescriptionWithFileLabelAttribute("Anisotropic Strength", "AnisotropicStrength")]
        ANISOTROPIC_STRENGTH,

        [DescriptionWithFileLabelAttribute("Shear/Normal Function", "ShearNormalFunction")]
        SHEAR_NORMAL_FUNCTION,

        [DescriptionWithFileLabelAttribute("C/Phi Function", "CPhiFunction")]
        C_PHI_FUNCTION,

        [DescriptionWithFileLabelAttribute("Generalized Hoek-Brown", "GeneralizedHoekBrown")]
        GENERALIZED_HOEK_BROWN,

        [DescriptionWithFileLabelAttribute("Vertical Stress Ratio", "VerticalStressRatio")]
        VERTICAL_STRESS_RATIO,

        [DescriptionWithFileLabelAttribute("Barton-Bandis", "BartonBandis")]
        BARTON_BANDIS,

        [DescriptionWithFileLabelAttribute("Power Curve", "PowerCurve")]
        POWER_CURVE,

        [DescriptionWithFileLabelAttribute("Hyperbolic", "Hyperbolic")]
        HYPERBOLIC,

        [DescriptionWithFileLabelAttribute("Discrete Function", "DiscreteFunction")]
        DISCRETE_FUNCTION,

        [DescriptionWithFileLabelAttribute("Drained-Undrained", "DrainedUndrained")]
        DRAINED_UNDRAINED,

        [DescriptionWithFileLabelAttribute("Generalized Anisotropic", "GeneralizedAnisotropic")]
        GENERALIZED_ANISOTROPIC,

        [DescriptionWithFileLabelAttribute("SHANSEP", "SHANSEP")]
        SHANSEP,

        [DescriptionWithFileLabelAttribute("Block Model", "BlockModel")]
        BLOCK_MODEL,

        [DescriptionWithFileLabelAttribute("Undrained/Vertical Stress Function", "UndrainedVerticalStressFunction")]
        UNDRAINED_VERTICAL_STRESS_FUNCTION,

        /// <summary>
        /// The file label "CNI" differs from the display text.
        /// </summary>
        [DescriptionWithFileLabelAttribute("CNI Rock Mass", "CNI")]
        CNI,

        NUM_STRENGTH_TYPES
    }

    /// <summary>
    /// No attributes here; members are 0, 1 and 2, and NUM_DATA_DEPENDENCY is 3, which fits a size
    /// for arrays indexed by the other members.
    /// </summary>
    public enum DatumDependencyIndex
    {
        YOUNGS_MODULUS = 0,
        COHESION,
        FRICTION_ANGLE,

        NUM_DATA_DEPENDENCY
    }

    /// <summary>
    /// Depth is 0 and Radial is 1 by declaration order.
    /// </summary>
    public enum DepthRadial
    {
        [DescriptionWithFileLabelAttribute("Depth", "Depth")]
        Depth,

        [DescriptionWithFileLabelAttribute("Radial", "Radial")]
        Radial
    }

    /// <summary>
    /// Both values are explicit, so member order does not affect them.
    /// </summary>
    public enum AnisotropyDefinition
    {
        [DescriptionWithFileLabelAttribute("Dip/Dip Direction", "DipDipDirection")]
        DIP_DIPDIR = 0,
        [DescriptionWithFileLabelAttribute("Surface", "Surface")]
        SURFACE = 1
    }

    // Function Data
    public enum FunctionType
    {
        [Description("C/Phi Function")]
        C_PHI = 0,
        [Description("Discrete Function")]
        DISCRETE = 1,
        [Description("Shear/Normal Function")]
        SHEAR_NORMAL = 2,
        [Description("Interslice Function")]
        INTERSLICE = 3,
        [Description("Generalized Anisotropic Function")]
        GENERALIZED_ANISOTROPIC = 4,
        [Description("User Defined Support Function")]
        USER_DEF_SUPPORT = 5,
        [Description("Undrained/Vertical Stress Function")]
        UNDRAINED_VERTICAL = 6,
    }

    /// <summary>
    /// CALCULATE_SLIDE3 is 0 and USE_RSPILE_VALUES is 1, both set explicitly.
    /// </summary>
    public enum RSPileValuesLocation
    {
        [DescriptionWithFileLabelAttribute("Calculate from Slide3 model", "CalculateFromSlide3")]
        CALCULATE_SLIDE3 = 0,

        [DescriptionWithFileLabelAttribute("Use RSPile file values", "UseRSPile")]
        USE_RSPILE_VALUES = 1

    }

    /// <summary>
    /// Implementers expose their resistance data as a property tree through the single method.
    /// </summary>
    public interface IResistance
    {
        RFCPropertyTree GetResistanceTree();
    }

    /// <summary>
    /// FileLabel, Name and IsEditable are read-only, while the four count properties can be both
    /// read and assigned.
    /// </summary>
    public interface ITaperDepthOfSearch
    {
        string FileLabel { get; }
        string Name { get; }
        bool IsEditable { get; }
        int NumberOfInitialSurfaces { get; set; }
        int NumberOfSearchTeams { get; set; }
        int SurfaceAlteringIterations { get; set; }
        int NumDisplayedSurfaces { get; set; }
    }
}
