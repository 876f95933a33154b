using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// Specify how the seismic mesh data should be represented (as an actual <br />
    /// mesh, as a point set, and to hide or how to compile the shader.)
    /// </summary>
    public enum SeismicDrawMode
    {
        /// <summary>
        /// May have unsupported geometry when using shader for seismic mesh visualization.
        /// </summary>
        [DescriptionWithFileLabel("Solid Drawing", "Solid")]
        SOLID,

        /// <summary>
        /// The members take the default values 0, 1 and 2, so inserting one shifts the values of
        /// those after it.
        /// </summary>
        [DescriptionWithFileLabel("Outline Drawing", "Outline")]
        OUTLINE,

        /// <summary>
        /// Seismic data shall be drawn as points only, with a color gradient
        /// belted across regions that are dissmilar.
        /// </summary>
        [DescriptionWithFileLabel("Points Drawing", "Points")]
        POINTS
    }
}
