// Stand-in for DevExpress.Xpf.Grid.ItemsSourceChangedEventArgs (outside library not served by any registry):
// the data source a grid had and the one it has now.
using System;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class ItemsSourceChangedEventArgs : EventArgs
    {
        public ItemsSourceChangedEventArgs(object oldItemsSource, object newItemsSource)
        {
            OldItemsSource = oldItemsSource;
            NewItemsSource = newItemsSource;
        }

        public object OldItemsSource { get; }

        public object NewItemsSource { get; }
    }
}
