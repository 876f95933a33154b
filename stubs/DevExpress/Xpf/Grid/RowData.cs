// Stand-in for DevExpress.Xpf.Grid.RowData (outside library not served by any registry):
// a row as its cells see it: the data object and the view.
namespace DevExpress.Xpf.Grid
{
    public class RowData
    {
        internal RowData(DataViewBase view, object row)
        {
            View = view;
            Row = row;
        }

        public object Row { get; }

        public DataViewBase View { get; }

        /// <summary>The handle of the row in its grid.</summary>
        public RowHandle RowHandle
        {
            get { return new RowHandle(View?.DataControl?.FindRow(Row) ?? int.MinValue); }
        }
    }
}
