// Stand-in for DevExpress.Xpf.Grid.TableViewHitInfo (outside library not served by any registry):
// the row and column under a point of a table view.
namespace DevExpress.Xpf.Grid
{
    public class TableViewHitInfo
    {
        internal TableViewHitInfo(int rowHandle, ColumnBase column, bool inRow, bool onHeader)
        {
            RowHandle = rowHandle;
            Column = column;
            InRow = inRow;
            if (onHeader)
                HitTest = TableViewHitTest.ColumnHeader;
            else if (InRowCell)
                HitTest = TableViewHitTest.RowCell;
            else if (inRow)
                HitTest = TableViewHitTest.RowOutsideCells;
            else
                HitTest = TableViewHitTest.DataAreaOutsideRows;
        }

        public int RowHandle { get; }

        public ColumnBase Column { get; }

        public bool InRow { get; }

        public bool InRowCell
        {
            get { return InRow && Column != null; }
        }

        public TableViewHitTest HitTest { get; }
    }
}
