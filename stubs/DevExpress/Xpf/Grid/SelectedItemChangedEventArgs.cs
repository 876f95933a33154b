// Stand-in for DevExpress.Xpf.Grid.SelectedItemChangedEventArgs (outside library not served by any
// registry): the row selected before and the row selected now.
using System;

namespace DevExpress.Xpf.Grid
{
    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public object OldItem { get; }

        public object NewItem { get; }
    }
}
