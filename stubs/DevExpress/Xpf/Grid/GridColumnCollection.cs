// Stand-in for DevExpress.Xpf.Grid.GridColumnCollection (outside library not served by any
// registry): the columns of a GridControl.
using System.Collections.ObjectModel;

namespace DevExpress.Xpf.Grid
{
    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
    }
}
