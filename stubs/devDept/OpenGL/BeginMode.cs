// Stand-in for OpenGL.BeginMode (outside library not served by any registry): the primitive modes of gl.Begin, with the standard OpenGL values.

namespace OpenGL
{
    public enum BeginMode : uint
    {
        POINTS = 0x0000,
        LINES = 0x0001,
        LINE_LOOP = 0x0002,
        LINE_STRIP = 0x0003,
        TRIANGLES = 0x0004,
    }
}
