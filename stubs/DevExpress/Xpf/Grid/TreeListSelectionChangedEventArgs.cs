// Stand-in for DevExpress.Xpf.Grid.TreeListSelectionChangedEventArgs (outside library not served
// by any registry): a change of the selected nodes of a tree list; its Source is the view.
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class TreeListSelectionChangedEventArgs : RoutedEventArgs
    {
        public TreeListSelectionChangedEventArgs(TreeListView source)
            : base(null, source)
        {
        }
    }
}
