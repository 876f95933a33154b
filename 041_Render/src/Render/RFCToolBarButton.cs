/*
 * Eyeshot toolbar button that also stores a ButtonType, fixed at construction and exposed
 * read-only as kind.
 */
using devDept.Eyeshot;

namespace Render
{
    public class RFCToolBarButton : ToolBarButton
    {
        public ButtonType kind { get; }
        public RFCToolBarButton(ButtonType button_type, string tooltip, styleType style)
            : base(null, "", tooltip, style, true, true)
        {
            kind = button_type;
        }
    }
}
