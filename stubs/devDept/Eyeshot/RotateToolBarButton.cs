// Stand-in for devDept.Eyeshot.RotateToolBarButton (outside library not served by any registry): the toolbar's rotate button as plain state.

namespace devDept.Eyeshot
{
    public class RotateToolBarButton : ToolBarButton
    {
        public RotateToolBarButton(string toolTipText, styleType style, bool visible, bool enabled)
            : base(null, "Rotate", toolTipText, style, visible, enabled)
        {
        }
    }
}
