// Stand-in for OpenGL.PolygonMode (outside library not served by any registry): the polygon rasterization modes of gl.PolygonMode, with the standard OpenGL values.

namespace OpenGL
{
    public enum PolygonMode : uint
    {
        Line = 0x1B01,
        Fill = 0x1B02,
    }
}
