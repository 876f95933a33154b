// Stand-in for devDept.Eyeshot.HomeToolBarButton (outside library not served by any registry): the toolbar's home-view button as plain state.

namespace devDept.Eyeshot
{
    public class HomeToolBarButton : ToolBarButton
    {
        public HomeToolBarButton(string toolTipText, styleType style, bool visible, bool enabled)
            : base(null, "Home", toolTipText, style, visible, enabled)
        {
        }
    }
}
