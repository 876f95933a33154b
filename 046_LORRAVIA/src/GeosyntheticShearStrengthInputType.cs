/*
 * Chooses how geosynthetic shear strength is entered: friction angle and cohesion, coefficient of
 * interaction, or friction factor, numbered 0 to 2, each with a display text and a file label.
 */
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    /// <summary>
    /// Shear Strength Input Types
    /// </summary>
    public enum GeosyntheticShearStrengthInputType
    {
        [DescriptionWithFileLabel("Friction Angle & Cohesion", "FrictionAndCohesion")]
        FRICTION_ANGLE_AND_COHESION = 0,
        [DescriptionWithFileLabel("Coefficient of Interaction", "CoefficientOfInteraction")]
        COEFFICIENT_OF_INTERATION = 1,
        [DescriptionWithFileLabel("Friction Factor", "FrictionFactor")]
        FRICTION_FACTOR = 2,
    };
}
