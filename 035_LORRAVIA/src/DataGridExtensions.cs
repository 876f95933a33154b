/*
 * Helpers for reaching the realized row and cell containers of a WPF DataGrid by index.
 * GetCell(grid, int, int) first resolves the row through GetRow, which scrolls a virtualized row
 * into view so its container gets generated. It then finds that row's DataGridCellsPresenter with
 * the recursive GetVisualChild search and asks the presenter's generator for the cell.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LORRAVIA
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// Depth-first search below parent: each child is tested, then its own subtree is searched
        /// before the next sibling, so the first match in that order wins. The parent itself is
        /// never tested, and null comes back when nothing matches.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        public static DataGridRow GetRow(this DataGrid grid, int index)
        {
            // ContainerFromIndex yields null when the row has no container, as happens for rows
            // virtualized out of view.
            var row = grid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            if (row == null)
            {
                // may be virtualized, bring into view and try again
                if(grid.Items.Count > index)
                {
                    // Layout is updated and the item scrolled into view so the generator creates
                    // the container before the second lookup; an index at or beyond Items.Count
                    // skips this and returns null.
                    grid.UpdateLayout();
                    grid.ScrollIntoView(grid.Items[index]);
                    row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
                }
            }
            return row;
        }

        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
                if (presenter == null)
                {
                    // When the row's cells have no presenter yet, the row and the given column are
                    // scrolled into view and the search runs again.
                    grid.ScrollIntoView(row, grid.Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                }
                return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
            }
            return null;
        }

        public static DataGridCell GetCell(this DataGrid grid, int row, int column)
        {
            DataGridRow rowContainer = grid.GetRow(row);
            return grid.GetCell(rowContainer, column);
        }
    }
}
