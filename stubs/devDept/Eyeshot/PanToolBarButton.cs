// Stand-in for devDept.Eyeshot.PanToolBarButton (outside library not served by any registry): the toolbar's pan button as plain state.

namespace devDept.Eyeshot
{
    public class PanToolBarButton : ToolBarButton
    {
        public PanToolBarButton(string toolTipText, styleType style, bool visible, bool enabled)
            : base(null, "Pan", toolTipText, style, visible, enabled)
        {
        }
    }
}
