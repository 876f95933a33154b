// Stand-in for devDept.Eyeshot.ZoomFitToolBarButton (outside library not served by any registry): the toolbar's zoom fit button as plain state.

namespace devDept.Eyeshot
{
    public class ZoomFitToolBarButton : ToolBarButton
    {
        public ZoomFitToolBarButton(string toolTipText, styleType style, bool visible, bool enabled)
            : base(null, "ZoomFit", toolTipText, style, visible, enabled)
        {
        }
    }
}
