// Stand-in for DevExpress.Xpf.Grid.TreeListColumn (outside library not served by any registry):
// a column of a TreeListControl.
namespace DevExpress.Xpf.Grid
{
    public class TreeListColumn : ColumnBase
    {
    }
}
