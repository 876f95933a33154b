#pragma warning disable SA1629 // Documentation text should end with a period
#pragma warning disable SA1601 // Partial elements should be documented
namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// The values are numbered in order starting at zero, so inserting a new member shifts every
    /// later value.
    /// </summary>
    public enum ColourToCompanionColourType : int
    {
        Default = 0, /* default */
        GrayscaleDark, /* grayscale dark */
        Bluescale, /* bluescale */
        Lighter, /* lighter */
        Darker, /* darker */
        Identity, /* identity */
        BluerTint, /* bluer tint */
        BluerShade, /* bluer shade */
    }
}
