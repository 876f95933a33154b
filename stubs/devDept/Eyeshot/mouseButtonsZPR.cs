// Stand-in for devDept.Eyeshot.mouseButtonsZPR (outside library not served by any registry): the mouse buttons that zoom, pan or rotate.

namespace devDept.Eyeshot
{
    public enum mouseButtonsZPR
    {
        None,
        Left,
        Middle,
        Right,
    }
}
