// Stand-in for OpenGL.PrimitiveType (outside library not served by any registry): the primitive types of gl.Begin, with the standard OpenGL values.

namespace OpenGL
{
    public enum PrimitiveType : uint
    {
        GL_POINTS = 0x0000,
        GL_LINES = 0x0001,
        GL_LINE_LOOP = 0x0002,
        GL_LINE_STRIP = 0x0003,
        GL_TRIANGLES = 0x0004,
    }
}
