// Stand-in for DevExpress.Xpf.Grid.GridCell (outside library not served by any registry):
// names a cell by its row handle and column.
namespace DevExpress.Xpf.Grid
{
    public class GridCell
    {
        public GridCell(int rowHandle, GridColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }

        public GridColumn Column { get; }
    }
}
