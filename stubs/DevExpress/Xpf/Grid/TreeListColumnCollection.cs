// Stand-in for DevExpress.Xpf.Grid.TreeListColumnCollection (outside library not served by any
// registry): the columns of a TreeListControl.
using System.Collections.ObjectModel;

namespace DevExpress.Xpf.Grid
{
    public class TreeListColumnCollection : ObservableCollection<TreeListColumn>
    {
    }
}
