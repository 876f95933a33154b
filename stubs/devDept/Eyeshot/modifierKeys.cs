// Stand-in for devDept.Eyeshot.modifierKeys (outside library not served by any registry): the modifier keys of a viewport action.

namespace devDept.Eyeshot
{
    public enum modifierKeys
    {
        None,
        Shift,
        Ctrl,
        Alt,
    }
}
