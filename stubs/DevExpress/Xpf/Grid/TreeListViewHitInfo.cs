// Stand-in for DevExpress.Xpf.Grid.TreeListViewHitInfo (outside library not served by any
// registry): the node and column under a point of a tree list view.
namespace DevExpress.Xpf.Grid
{
    public class TreeListViewHitInfo
    {
        internal TreeListViewHitInfo(int rowHandle, ColumnBase column, bool inRow)
        {
            RowHandle = rowHandle;
            Column = column;
            InRow = inRow;
        }

        public int RowHandle { get; }

        public ColumnBase Column { get; }

        public bool InRow { get; }

        public bool InRowCell
        {
            get { return InRow && Column != null; }
        }
    }
}
