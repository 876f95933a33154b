// Stand-in for devDept.Eyeshot.rotationCenterType (outside library not served by any registry): where the camera rotates about.

namespace devDept.Eyeshot
{
    public enum rotationCenterType
    {
        ViewportCenter,
        CursorLocation,
        Point,
    }
}
