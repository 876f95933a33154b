/*
 * Lists strength criteria; MOHR_COULOMB displays as Intercept, and NONE has no description.
 */
namespace LORRAVIA
{
    public enum StrengthCriteria
    {
        [DescriptionWithFileLabel("Intercept","Intercept")]
        MOHR_COULOMB,
        [DescriptionWithFileLabel("Mobilized","Mobilized")]
        MOBILIZED,
        NONE
    };
}
