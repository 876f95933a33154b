// Stand-in for OpenGL.GetParameter (outside library not served by any registry): the state values gl.GetFloatv reads, with the standard OpenGL values.

namespace OpenGL
{
    public enum GetParameter : uint
    {
        GL_POINT_SIZE = 0x0B11,
        GL_LINE_WIDTH = 0x0B21,
    }
}
