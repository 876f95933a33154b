// Stand-in for OpenGL.MaterialFace (outside library not served by any registry): the polygon faces of gl.PolygonMode, with the standard OpenGL values.

namespace OpenGL
{
    public enum MaterialFace : uint
    {
        FrontAndBack = 0x0408,
    }
}
