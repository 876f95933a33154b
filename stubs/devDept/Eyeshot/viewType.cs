// Stand-in for devDept.Eyeshot.viewType (outside library not served by any registry): the standard views.

namespace devDept.Eyeshot
{
    public enum viewType
    {
        Top,
        Front,
        Left,
        Right,
        Rear,
        Back,
        Bottom,
        Isometric,
        IsometricRight,
        Dimetric,
        Trimetric,
        FrontTop,
        TopRight,
        FrontBottomLeftIso,
        Home,
        Other,
    }
}
