// Stand-in for DevExpress.Xpf.Grid.GridColumn (outside library not served by any registry):
// a column of a GridControl.
namespace DevExpress.Xpf.Grid
{
    public class GridColumn : ColumnBase
    {
    }
}
