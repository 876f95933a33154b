/*
 * Lists the univariate distribution types, numbered 0 to 4, each carrying a description, a file
 * label and a display name.
 */
namespace DFN3DModel
{
    public enum UnivariateDistributionType
    {
        /// <summary>
        /// NONE is 0, the enum's default value.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("None", "None")]
        [System.ComponentModel.DataAnnotations.Display(Name = "None")]
        NONE = 0,
        [LORRAVIA.DescriptionWithFileLabel("Uniform", "Uniform")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Uniform")]
        UNIFORM = 1,
        [LORRAVIA.DescriptionWithFileLabel("Normal", "Normal")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Normal")]
        NORMAL = 2,
        [LORRAVIA.DescriptionWithFileLabel("Exponential", "Exponential")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Exponential")]
        EXPONENTIAL = 3,
        /// <summary>
        /// The only member whose display name, "Log-Normal", differs from its file label.
        /// </summary>
        [LORRAVIA.DescriptionWithFileLabel("LogNormal", "LogNormal")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Log-Normal")]
        LOGNORMAL = 4,
    }
}
