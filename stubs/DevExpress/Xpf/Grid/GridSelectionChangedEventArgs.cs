// Stand-in for DevExpress.Xpf.Grid.GridSelectionChangedEventArgs (outside library not served by any
// registry): a change of the selected rows of a grid; its Source is the view.
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
        public GridSelectionChangedEventArgs(DataViewBase source)
            : base(null, source)
        {
        }
    }
}
