namespace LORRAVIA
{
    /// <summary>
    /// Styles for deriving a companion colour from a base colour; only the last two members are
    /// documented.
    /// </summary>
    public enum ColourToCompanionColourType
    {
        Default,
        GrayscaleDark,
        Bluescale,
        Lighter,
        Darker,
        Identity,
        /// <summary>
        /// Tints towards blue.
        /// </summary>
        BluerTint,
        /// <summary>
        /// Shades towards blue.
        /// </summary>
        BluerShade
    }
}
