/*
 * Finds the row and cell containers of a WPF DataGrid by index, forcing layout and scrolling when
 * virtualization has not yet generated them. GetCell by indexes calls GetRow, then GetCell by row,
 * which uses the depth-first GetVisualChild search to reach the row's cells presenter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LORRAVIA.UserInterface
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// Depth-first search that returns the first descendant of type T, testing each child
        /// before descending into it; returns null when there is none, including when parent has no
        /// children.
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

        /// <summary>
        /// ContainerFromIndex gives null for rows not yet generated; when index is in range, the
        /// grid updates layout and scrolls the item into view so its container exists, then looks
        /// again. An index at or past Items.Count returns null.
        /// </summary>
        public static DataGridRow GetRow(this DataGrid grid, int index)
        {
            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null && grid.Items.Count > index)
            {
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        /// <summary>
        /// Returns null for a null row. If the cells presenter is not yet in the row's visual tree,
        /// scrolls to the row item and column and forces layout before searching again.
        /// </summary>
        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
                if (presenter == null)
                {
                    grid.ScrollIntoView(row.Item, grid.Columns[column]);
                    grid.UpdateLayout();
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
