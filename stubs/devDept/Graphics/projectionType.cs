// Stand-in for devDept.Graphics.projectionType (outside library not served by any registry): the camera projections.

namespace devDept.Graphics
{
    public enum projectionType
    {
        Perspective,
        Orthographic,
    }
}
