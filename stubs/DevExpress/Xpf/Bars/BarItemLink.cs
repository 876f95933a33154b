// Stand-in for DevExpress.Xpf.Bars.BarItemLink (outside library not served by any registry):
// shows an item declared elsewhere (in the BarManager) inside a bar or sub-menu; a click on it
// clicks the item.
using System.Windows;

namespace DevExpress.Xpf.Bars
{
    public class BarItemLink : FrameworkContentElement
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            nameof(Item), typeof(BarItem), typeof(BarItemLink), new PropertyMetadata(null));

        public BarItem Item
        {
            get { return (BarItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
    }
}
