// Stand-in for DevExpress.Xpf.Core.HeaderItemControl (outside library not served by any
// registry): the element that shows one item of a window's header.
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class HeaderItemControl : ContentControl
    {
    }
}
