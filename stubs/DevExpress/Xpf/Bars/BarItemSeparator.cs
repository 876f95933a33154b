// Stand-in for DevExpress.Xpf.Bars.BarItemSeparator (outside library not served by any registry):
// a line between the items of a bar or menu.
using System.Windows;

namespace DevExpress.Xpf.Bars
{
    public class BarItemSeparator : BarItem
    {
        static BarItemSeparator()
        {
            IsEnabledProperty.OverrideMetadata(typeof(BarItemSeparator), new UIPropertyMetadata(false));
        }
    }
}
