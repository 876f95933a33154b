// Stand-in for OpenGL.EnableCap (outside library not served by any registry): the capabilities of gl.Enable/gl.Disable, with the standard OpenGL values.

namespace OpenGL
{
    public enum EnableCap : uint
    {
        CullFace = 0x0B44,
        Lighting = 0x0B50,
    }
}
