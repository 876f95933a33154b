// Stand-in for devDept.Graphics.MouseButtons (outside library not served by any registry): the mouse buttons.

namespace devDept.Graphics
{
    [System.Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 4,
    }
}
