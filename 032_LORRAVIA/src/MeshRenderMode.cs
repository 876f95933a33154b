/*
 * Wraps a chosen mesh rendering mode so it can be passed as an IRenderMode, exposing the mode's
 * attribute description as the text that renderers look modes up by.
 */
namespace LORRAVIA
{
    public class MeshRenderMode : IRenderMode
    {
        /// <summary>
        /// Enumerator specifying the supported rendering modes for node geometries on the model.
        /// </summary>
        public enum Mode
        {
            [DescriptionWithFileLabelAttribute("By Texture", "ByTexture")]
            TEXTURE_MAPPING = 0,
            [DescriptionWithFileLabelAttribute("By Property Colour", "ByPropertyColour")]
            PROPERTY_COLOUR,
            [DescriptionWithFileLabelAttribute("By Group Colour", "ByGroupColour")]
            GROUP_COLOUR,
        }

        public Mode SelectedMode { get; set; }

        /// <summary>
        /// Worked out again on each read from SelectedMode, so changing the mode also changes this
        /// lookup key.
        /// </summary>
        public string Description { get { return SelectedMode.GetDescription(); } }

        public MeshRenderMode(Mode mode)
        {
            this.SelectedMode = mode;
        }
    }
}
