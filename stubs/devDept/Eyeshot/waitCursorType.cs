// Stand-in for devDept.Eyeshot.waitCursorType (outside library not served by any registry): when the viewport control shows a wait cursor.

namespace devDept.Eyeshot
{
    public enum waitCursorType
    {
        None,
        Acis,
    }
}
