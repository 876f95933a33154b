// Stand-in for DevExpress.Xpf.Grid.TableViewHitTest (outside library not served by any registry):
// the parts of a table view a point can fall on.
namespace DevExpress.Xpf.Grid
{
    public enum TableViewHitTest
    {
        None,
        ColumnHeader,
        RowCell,
        RowOutsideCells,
        DataArea,
        DataAreaOutsideRows,
        Footer
    }
}
