// Stand-in for OpenGL.VBOParamsTexture (outside library not served by any registry): the data of a textured vertex buffer: VBOParams with texture coordinates, as plain state.

namespace OpenGL
{
    public class VBOParamsTexture : VBOParams
    {
        public float[] TextureCoordinates;
    }
}
