/*
 * Lists the orientation distributions, Fisher or Dip/Dip Dir., with display names and file labels.
 */
namespace DFN3DModel
{
    public enum OrientationDistributionType
    {
        [LORRAVIA.DescriptionWithFileLabel("Fisher", "Fisher")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Fisher")]
        FISHER = 0,
        [LORRAVIA.DescriptionWithFileLabel("DipDipDir", "DipDipDir")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Dip/Dip Dir.")]
        DIPDIPDIR = 1
    }
}
