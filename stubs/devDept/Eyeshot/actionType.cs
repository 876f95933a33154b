// Stand-in for devDept.Eyeshot.actionType (outside library not served by any registry): the viewport's mouse action modes.

namespace devDept.Eyeshot
{
    public enum actionType
    {
        None,
        Zoom,
        Pan,
        Rotate,
        ZoomWindow,
        MagnifyingGlass,
        SelectByPick,
        SelectByBox,
        SelectVisibleByPick,
        SelectVisibleByPickDrag,
        SelectVisibleByPickLabel,
        SelectVisibleByBox,
        SelectVisibleByPickBox,
    HighlightEntity,
    Rotate3D,
    }
}
