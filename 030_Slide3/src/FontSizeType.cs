using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Size of the text and arrows drawn with a slip surface (factor of safety label, sliding
    /// direction arrow).
    /// </summary>
    public enum FontSizeType
    {
        [DescriptionWithFileLabel("Small", "Small")]
        Small = 0,
        [DescriptionWithFileLabel("Regular", "Regular")]
        Regular,
        [DescriptionWithFileLabel("Large", "Large")]
        Large
    }
}
