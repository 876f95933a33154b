/*
 * Two enums name stress-analysis quantities. SOLID_DATA_TYPES lists the values a user can pick,
 * each with a description and file label that use the same text. SOLID_FILE_CONTENTS names the
 * kinds of values a solid results file can hold and ends in UNDEFINED. Many members share names
 * across the two, but their numbers differ, so a numeric cast does not map like-named members. For
 * example, SIGMA_1 is 0 in one and 16 in the other, and DISPLACEMENT_X is 17 against 4.
 */
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// Holds 39 members numbered 0 to 38 in declaration order. Inserting or reordering members
    /// shifts the numbers of everything after them.
    /// </summary>
    public enum SOLID_DATA_TYPES
    {
        [DescriptionWithFileLabel("Sigma 1", "Sigma 1")]
        SIGMA_1,

        [DescriptionWithFileLabel("Sigma 2", "Sigma 2")]
        SIGMA_2,

        [DescriptionWithFileLabel("Sigma 3", "Sigma 3")]
        SIGMA_3,

        /// <summary>
        /// MEAN_STRESS through SIGMA3_OVER_SIGMA1 have no like-named member in SOLID_FILE_CONTENTS.
        /// </summary>
        [DescriptionWithFileLabel("Mean Stress", "Mean Stress")]
        MEAN_STRESS,

        [DescriptionWithFileLabel("Differential Stress", "Differential Stress")]
        DIFFERENTIAL_STRESS,

        [DescriptionWithFileLabel("Von Mises Stress", "Von Mises Stress")]
        VON_MISES_STRESS,

        [DescriptionWithFileLabel("Angelier Stress Ratio", "Angelier Stress Ratio")]
        ANGELIER_STRESS_RATIO,

        [DescriptionWithFileLabel("Sigma 3 / Sigma 1", "Sigma 3 / Sigma 1")]
        SIGMA3_OVER_SIGMA1,

        [DescriptionWithFileLabel("Sigma XX", "Sigma XX")]
        SIGMA_XX,

        [DescriptionWithFileLabel("Sigma YY", "Sigma YY")]
        SIGMA_YY,

        [DescriptionWithFileLabel("Sigma ZZ", "Sigma ZZ")]
        SIGMA_ZZ,

        [DescriptionWithFileLabel("Sigma XY", "Sigma XY")]
        SIGMA_XY,

        [DescriptionWithFileLabel("Sigma YZ", "Sigma YZ")]
        SIGMA_YZ,

        [DescriptionWithFileLabel("Sigma XZ", "Sigma XZ")]
        SIGMA_XZ,

        /// <summary>
        /// Named LOC_ here but NODE_X, NODE_Y and NODE_Z in SOLID_FILE_CONTENTS, so these names do
        /// not match across the two enums.
        /// </summary>
        [DescriptionWithFileLabel("X Location", "X Location")]
        LOC_X,

        [DescriptionWithFileLabel("Y Location", "Y Location")]
        LOC_Y,

        [DescriptionWithFileLabel("Z Location", "Z Location")]
        LOC_Z,

        [DescriptionWithFileLabel("X Displacement", "X Displacement")]
        DISPLACEMENT_X,

        [DescriptionWithFileLabel("Y Displacement", "Y Displacement")]
        DISPLACEMENT_Y,

        [DescriptionWithFileLabel("Z Displacement", "Z Displacement")]
        DISPLACEMENT_Z,

        /// <summary>
        /// TOTAL_DISPLACEMENT and STRENGTH_FACTOR also have no member of the same name in
        /// SOLID_FILE_CONTENTS.
        /// </summary>
        [DescriptionWithFileLabel("Total Displacement", "Total Displacement")]
        TOTAL_DISPLACEMENT,

        [DescriptionWithFileLabel("Strength Factor", "Strength Factor")]
        STRENGTH_FACTOR,

        /// <summary>
        /// Only the joint form exists here; SOLID_FILE_CONTENTS additionally has NODE_YIELDED.
        /// </summary>
        [DescriptionWithFileLabel("Joint Yielded", "Joint Yielded")]
        JOINT_YIELDED,

        [DescriptionWithFileLabel("Poisson's Ratio", "Poisson's Ratio")]
        POISSON_RATIO,

        [DescriptionWithFileLabel("Young's Modulus", "Young's Modulus")]
        YOUNGS_MODULUS,

        [DescriptionWithFileLabel("Compressive Strength", "Compressive Strength")]
        COMPRESSIVE_STRENGTH,

        [DescriptionWithFileLabel("mb Parameter", "mb Parameter")]
        MB_PARAM,

        [DescriptionWithFileLabel("s Parameter", "s Parameter")]
        S_PARAM,

        [DescriptionWithFileLabel("a Parameter", "a Parameter")]
        A_PARAM,

        [DescriptionWithFileLabel("Peak Cohesion", "Peak Cohesion")]
        PEAK_COHESION,

        [DescriptionWithFileLabel("Peak Friction Angle", "Peak Friction Angle")]
        PEAK_FRICTION_ANGLE,

        [DescriptionWithFileLabel("Peak Tensile Strength", "Peak Tensile Strength")]
        PEAK_TENSILE_STRENGTH,

        [DescriptionWithFileLabel("Spalling Criterion", "Spalling Criterion")]
        SPALLING,

        [DescriptionWithFileLabel("Normal Displacement", "Normal Displacement")]
        NORMAL_DISPLACEMENT,

        [DescriptionWithFileLabel("Tangential Displacement", "Tangential Displacement")]
        TANGENTIAL_DISPLACEMENT,

        [DescriptionWithFileLabel("Normal Stress", "Normal Stress")]
        NORMAL_STRESS,

        [DescriptionWithFileLabel("Shear Stress", "Shear Stress")]
        SHEAR_STRESS,

        [DescriptionWithFileLabel("Slip Tendency", "Slip Tendency")]
        SLIP_TENDENCY,

        [DescriptionWithFileLabel("Dilation Tendency", "Dilation Tendency")]
        DILATION_TENDENCY
    }

    /// <summary>
    /// Holds 41 members numbered 0 to 40. NODE_ID, the UNKNOWN and NORMAL_VECTOR members,
    /// NODE_YIELDED and UNDEFINED have no counterpart in SOLID_DATA_TYPES.
    /// </summary>
    public enum SOLID_FILE_CONTENTS
    {
        NODE_ID,
        NODE_X,
        NODE_Y,
        NODE_Z,
        DISPLACEMENT_X,
        DISPLACEMENT_Y,
        DISPLACEMENT_Z,
        UNKNOWN_X,
        UNKNOWN_Y,
        UNKNOWN_Z,
        SIGMA_XX,
        SIGMA_YY,
        SIGMA_ZZ,
        SIGMA_XY,
        SIGMA_YZ,
        SIGMA_XZ,
        SIGMA_1,
        SIGMA_2,
        SIGMA_3,
        NODE_YIELDED,
        NORMAL_VECTOR_X,
        NORMAL_VECTOR_Y,
        NORMAL_VECTOR_Z,
        JOINT_YIELDED,
        POISSON_RATIO,
        YOUNGS_MODULUS,
        COMPRESSIVE_STRENGTH,
        MB_PARAM,
        S_PARAM,
        A_PARAM,
        PEAK_COHESION,
        PEAK_FRICTION_ANGLE,
        PEAK_TENSILE_STRENGTH,
        SPALLING,
        NORMAL_DISPLACEMENT,
        TANGENTIAL_DISPLACEMENT,
        NORMAL_STRESS,
        SHEAR_STRESS,
        SLIP_TENDENCY,
        DILATION_TENDENCY,
        /// <summary>
        /// Last member, with value 40; new members added above it change its number.
        /// </summary>
        UNDEFINED
    }
}
