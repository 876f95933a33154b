// Stand-in for devDept.Eyeshot.zoomStyleType (outside library not served by any registry): where zooming centres.

namespace devDept.Eyeshot
{
    public enum zoomStyleType
    {
        AtCursorLocation,
        AtViewportCenter,
    }
}
