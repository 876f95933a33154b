// Stand-in for DevExpress.Xpf.Grid.RowEventArgs (outside library not served by any registry):
// the row an event is about.
using System;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class RowEventArgs : RoutedEventArgs
    {
        public RowEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; }

        public object Row { get; }
    }
}
