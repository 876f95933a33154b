// Stand-in for devDept.Eyeshot.ZoomToolBarButton (outside library not served by any registry): the toolbar's zoom button as plain state.

namespace devDept.Eyeshot
{
    public class ZoomToolBarButton : ToolBarButton
    {
        public ZoomToolBarButton(string toolTipText, styleType style, bool visible, bool enabled)
            : base(null, "Zoom", toolTipText, style, visible, enabled)
        {
        }
    }
}
