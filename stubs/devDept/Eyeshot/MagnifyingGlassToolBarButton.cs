// Stand-in for devDept.Eyeshot.MagnifyingGlassToolBarButton (outside library not served by any registry): the toolbar's magnifying glass button as plain state.

namespace devDept.Eyeshot
{
    public class MagnifyingGlassToolBarButton : ToolBarButton
    {
        public MagnifyingGlassToolBarButton(string toolTipText, styleType style, bool visible, bool enabled)
            : base(null, "MagnifyingGlass", toolTipText, style, visible, enabled)
        {
        }
    }
}
