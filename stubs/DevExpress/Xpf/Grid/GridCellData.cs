// Stand-in for DevExpress.Xpf.Grid.GridCellData (outside library not served by any registry):
// a cell as its template sees it: the row, the column and the cell's value.
namespace DevExpress.Xpf.Grid
{
    public class GridCellData
    {
        internal GridCellData(RowData rowData, ColumnBase column, object value)
        {
            RowData = rowData;
            Column = column;
            Value = value;
        }

        public RowData RowData { get; }

        public ColumnBase Column { get; }

        public object Value { get; }

        /// <summary>The data object of the row.</summary>
        public object Data
        {
            get { return RowData?.Row; }
        }
    }
}
