// Stand-in for DevExpress.Xpf.Grid.TableView (outside library not served by any registry):
// shows the rows of a GridControl as a table.
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class TableView : GridViewBase
    {
        /// <summary>Sizes the column to fit its header and cells.</summary>
        public void BestFitColumn(ColumnBase column)
        {
            Presenter.FitColumn(column);
        }

        /// <summary>What lies under the element: a row, a cell, a header or the empty data area.</summary>
        public TableViewHitInfo CalcHitInfo(DependencyObject element)
        {
            int rowHandle;
            ColumnBase column;
            bool inRow, onHeader;
            HitTest(element, out rowHandle, out column, out inRow, out onHeader);
            return new TableViewHitInfo(rowHandle, column, inRow, onHeader);
        }
    }
}
