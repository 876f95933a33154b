// Stand-in for devDept.Eyeshot.coordinateSystemPositionType (outside library not served by any registry): where the coordinate system icon sits.

namespace devDept.Eyeshot
{
    public enum coordinateSystemPositionType
    {
        BottomLeft,
        BottomRight,
        TopLeft,
        TopRight,
    }
}
