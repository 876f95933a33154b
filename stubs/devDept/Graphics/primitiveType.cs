// Stand-in for devDept.Graphics.primitiveType (outside library not served by any registry): the primitive kinds of a vertex buffer.

namespace devDept.Graphics
{
    public enum primitiveType
    {
        Points,
        Lines,
        LineStrip,
        Triangles,
        DynamicSolid,
    }
}
