// Stand-in for OpenGL.VBOParams (outside library not served by any registry): the data a vertex buffer is compiled from (vertex and normal coordinates, primitive mode), as plain state.
using devDept.Graphics;

namespace OpenGL
{

    public class VBOParams
    {
        public float[] vertices;

        public float[] normals;

        public primitiveType primitiveMode;
    }
}
