/*
 * Enumerations for joint failure criteria, material stiffness and material strength, where each
 * value carries a description and a file label through DescriptionWithFileLabel.
 */
using LORRAVIA;

namespace Examine3
{
    public enum JointFailureCriterionType : int
    {
        /// <summary>
        /// Each attribute takes the text first and the file label second; the file labels contain
        /// no spaces or hyphens.
        /// </summary>
        [DescriptionWithFileLabel("Elastic", "Elastic")]
        ELASTIC = 0,
        [DescriptionWithFileLabel("Mohr-Coulomb", "MohrCoulomb")]
        MOHR_COULOMB = 1,
        [DescriptionWithFileLabel("Barton-Bandis", "BartonBandis")]
        BARTON_BANDIS = 2,
    }

    public enum MaterialStiffnessType : int
    {
        [DescriptionWithFileLabel("Linear Isotropic", "LinearIsotropic")]
        ISOTROPIC = 0,
    }

    public enum MaterialStrengthType : int
    {
        /// <summary>
        /// The text "None" is paired with the file label "Elastic", so the two strings differ for
        /// this value.
        /// </summary>
        [DescriptionWithFileLabel("None", "Elastic")]
        ELASTIC = 0,
        [DescriptionWithFileLabel("Mohr Coulomb", "MohrCoulomb")]
        MOHR_COULOMB = 1,
        [DescriptionWithFileLabel("Hoek-Brown", "HoekBrown")]
        HOEK_BROWN = 2,
        [DescriptionWithFileLabel("Generalized Hoek-Brown", "GeneralizedHoekBrown")]
        GENERALIZED_HOEK_BROWN = 3,
    }
}
