// Stand-in for DevExpress.Xpf.Grid.EditGridCellData (outside library not served by any registry):
// the data of a cell that may be edited.
namespace DevExpress.Xpf.Grid
{
    public class EditGridCellData : GridCellData
    {
        internal EditGridCellData(RowData rowData, ColumnBase column, object value)
            : base(rowData, column, value)
        {
        }
    }
}
