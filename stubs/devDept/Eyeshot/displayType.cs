// Stand-in for devDept.Eyeshot.displayType (outside library not served by any registry): the display modes.

namespace devDept.Eyeshot
{
    public enum displayType
    {
        Wireframe,
        Shaded,
        Rendered,
        Flat,
        HiddenLines,
    }
}
