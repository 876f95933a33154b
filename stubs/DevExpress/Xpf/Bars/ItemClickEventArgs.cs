// Stand-in for DevExpress.Xpf.Bars.ItemClickEventArgs (outside library not served by any
// registry): the bar item that was clicked and the link it was clicked through.
using System.Windows;

namespace DevExpress.Xpf.Bars
{
    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
            : base(BarItem.ItemClickEvent, item)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; }

        public BarItemLink Link { get; }
    }
}
