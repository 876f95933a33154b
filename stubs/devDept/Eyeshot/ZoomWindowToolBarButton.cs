// Stand-in for devDept.Eyeshot.ZoomWindowToolBarButton (outside library not served by any registry): the toolbar's zoom window button as plain state.

namespace devDept.Eyeshot
{
    public class ZoomWindowToolBarButton : ToolBarButton
    {
        public ZoomWindowToolBarButton(string toolTipText, styleType style, bool visible, bool enabled)
            : base(null, "ZoomWindow", toolTipText, style, visible, enabled)
        {
        }
    }
}
