// Stand-in for DevExpress.Xpf.Bars.PopupMenuBarControl (outside library not served by any
// registry): the element listing the items of an open popup menu. Popup menus list their items
// in a plain panel here, so no element of this type is made.
using System.Windows.Controls;

namespace DevExpress.Xpf.Bars
{
    public class PopupMenuBarControl : Control
    {
    }
}
