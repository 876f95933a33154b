// Stand-in for OpenGL.AttribMask (outside library not served by any registry): the attribute groups of gl.PushAttrib, with the standard OpenGL values.

namespace OpenGL
{
    [System.Flags]
    public enum AttribMask : uint
    {
        CurrentBit = 0x00000001,
        PolygonBit = 0x00000008,
        EnableBit = 0x00002000,
        GL_ALL_ATTRIB_BITS = 0x000FFFFF,
    }
}
