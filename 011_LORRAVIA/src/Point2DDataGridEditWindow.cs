/*
 * Edits a list of 2D points as rows of text in a data grid, one editable X/Y row per point. The
 * constructor turns any starting points into rows in PointStrings; a derived window must then call
 * InitializeComponentInternal to attach its grid before the cut, insert, delete or append handlers
 * run. Each of those handlers changes PointStrings and then calls RefreshItems, which redraws the
 * grid and runs the optional post-process callback. On OK, the rows are parsed back into points,
 * and rows that do not parse are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class Point2DDataGridEditWindow : ModelessWindow
    {
        /// <summary>
        /// Set only by okayButtonHandler, so it stays null until the user confirms.
        /// </summary>
        public List<LORRAVIA2DPoint> Points { get; protected set; }

        public DelayedObservableIndexedPropertyCollection<ObservableVertex2DText> PointStrings { get; protected set; }

        /// <summary>
        /// Null until InitializeComponentInternal runs; AddPoints tolerates that, but the grid
        /// handlers dereference it directly.
        /// </summary>
        protected LORRAVIADataGrid VertexTableDataGrid { get; set; } = null;

        protected virtual bool UVModeEnabled { get { return false; } }
        /// <summary>
        /// Holds the rows that were selected at the moment of a cut; it is cleared at the start of
        /// every cut.
        /// </summary>
        protected List<ObservableVertex2DText> dataGridCopyPaste = new List<ObservableVertex2DText> { };

        public Point2DDataGridEditWindow(Window parent, string title, List<LORRAVIA2DPoint> initialPoints = null)
        {
            PointStrings = new DelayedObservableIndexedPropertyCollection<ObservableVertex2DText>();

            Title = title;
            
            if(initialPoints != null)
            {
                AddPoints(initialPoints);
            }
        }

        /// <summary>
        /// Runs after every grid refresh made through RefreshItems, so dependent views can follow
        /// edits.
        /// </summary>
        public RFCGenericEventHandler RefreshItemsPostProcess { get; set; } = null;
        protected void RefreshItems()
        {
            VertexTableDataGrid.Items.Refresh();
            RefreshItemsPostProcess?.Invoke();
        }
        protected void InitializeComponentInternal(LORRAVIADataGrid dataGrid)
        {
            VertexTableDataGrid = dataGrid;
        }

        public void AddPoints(List<LORRAVIA2DPoint> points)
        {
            foreach (var point in points)
            {
                // ToString with no arguments formats each coordinate in the current culture.
                PointStrings.Add(new ObservableVertex2DText(point.X.ToString(), point.Y.ToString(), PointStrings));
            }

            VertexTableDataGrid?.ForceDataGridRefresh();
        }
        /// <summary>
        /// With eliminateInvalidPoints false, the result has exactly one entry per row, with null
        /// for a row that fails to parse, so indices still match rows. For example, rows (1,2),
        /// (a,2), (3,4) give [p, null, p]. With true, the same rows give just the two valid points.
        /// </summary>
        public List<LORRAVIA2DPoint> GetPointsFromPointStrings(bool eliminateInvalidPoints)
        {
            bool isNumerical = false;
            double[] XYPair = null;

            List<LORRAVIA2DPoint> newPoints = new List<LORRAVIA2DPoint>() { };

            // Extract the points from the strings
            foreach(var pointString in PointStrings)
            {
                isNumerical = pointString.IsNumerical(out XYPair);
                if(isNumerical)
                {
                    newPoints.Add(new LORRAVIA2DPoint(XYPair[0], XYPair[1]));
                }
                else
                {
                    if(!eliminateInvalidPoints)
                    {
                        newPoints.Add(null);
                    }
                }
            }

            return newPoints;
        }

        /// <summary>
        /// Stops at the first row that parses, and returns false when there are no rows.
        /// </summary>
        protected bool IsAnyPointNumerical()
        {
            bool isNumerical = false;
            double[] XYPair = null;
            foreach (var pointString in PointStrings)
            {
                isNumerical = pointString.IsNumerical(out XYPair);
                if (isNumerical)
                {
                    return true;
                }
            }

            return false;
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // Rows that do not parse are left out of the result.
            Points = GetPointsFromPointStrings(true);
            Okay();
        }

        protected void importButton(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Not implemented");
        }
        protected void exportButton(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Not implemented");
        }

        // make the row headers start from 1 instead of 0
        protected void row_header(object sender, DataGridRowEventArgs args)
        {
            args.Row.Header = (args.Row.GetIndex() + 1).ToString();
        }

        protected void dataGridCut(object sender, EventArgs args)
        {
            int selectedIndex = VertexTableDataGrid.SelectedIndex;

            // Copies to the clipboard first, while the selected rows still exist.
            ApplicationCommands.Copy.Execute(null, VertexTableDataGrid);

            dataGridCopyPaste.Clear();
            // find selections after placing copies into clipboard
            foreach (ObservableVertex2DText item in VertexTableDataGrid.SelectedItems)
            {
                // Takes a separate list of the selection, so removing rows does not change the
                // collection being enumerated.
                dataGridCopyPaste.Add(item);
            }
            
            foreach (ObservableVertex2DText item in dataGridCopyPaste)
            {
                PointStrings.Remove(item);
            }

            // Keeps the same index selected if it is still in range. Otherwise the last row is
            // selected: cutting rows 3–4 of five leaves three rows, so row 2 is selected, and an
            // empty grid gives -1.
            if (selectedIndex < VertexTableDataGrid.Items.Count)
            {
                // selection update
                VertexTableDataGrid.SelectedIndex = selectedIndex;
            }
            else
            {
                VertexTableDataGrid.SelectedIndex = VertexTableDataGrid.Items.Count - 1;
            }
            RefreshItems();
        }

        protected void dataGridInsert(object sender, EventArgs args)
        {
            int selectedIndex = VertexTableDataGrid.SelectedIndex;
            ObservableVertex2DText newPointString = new ObservableVertex2DText();

            // Inserts the new row just below the selected one: a selection of 2 puts the row at
            // index 3, and with no selection (-1) the row goes to the top.
            if (selectedIndex != VertexTableDataGrid.Items.Count)
            {
                PointStrings.Insert(selectedIndex + 1, newPointString);
            }
            else
            {
                PointStrings.Add(newPointString);
            }
            RefreshItems();
        }

        protected void dataGridDelete(object sender, EventArgs args)
        {
            List<int> selected_rows = VertexTableDataGrid.GetSelectedRows();

            int top = -1;
            if (selected_rows.Count > 0)
            {
                foreach (int i in selected_rows)
                {
                    // Removes by index, in the order the grid reports the selected rows.
                    PointStrings.RemoveAt(i);
                }
                if (VertexTableDataGrid.Items.Count > 0)
                {
                    // Selects the row just above the topmost removed row, or row 0 if the topmost
                    // removed row was row 0. For example, deleting rows 3 and 4 selects row 2. The
                    // new selection is applied after the refresh.
                    int min = selected_rows.Min() - 1;
                    if (min == -1)
                    {
                        top = 0;
                    }
                    else
                    {
                        top = min;
                    }
                }
                RefreshItems();
                if (top != -1)
                {
                    VertexTableDataGrid.SelectedIndex = top;
                }
            }
        }

        protected void dataGridAppend(object sender, EventArgs args)
        {
            int toAppend = 0;

            RowsToAppendWindow window = new RowsToAppendWindow(this);
            // Rows are added only when the dialog closes with a positive result; ShowDialog blocks
            // until the dialog closes.
            window.Closing += (target, a) => {
                RowsToAppendWindow view = target as RowsToAppendWindow;

                if (view.ModelessResult)
                {
                    toAppend = view.Number;

                    for (int i = 0; i < toAppend; i++)
                    {
                        PointStrings.Add(new ObservableVertex2DText());
                    }
                    RefreshItems();
                }

                return;
            };

            window.ShowDialog();
        }
        private void remove_column(int index)
        {
            // Does nothing when no grid is attached or the index is past the last column.
            if (VertexTableDataGrid != null && index < VertexTableDataGrid.Columns.Count)
            {
                VertexTableDataGrid.Columns.RemoveAt(index);
            }
        }

        private void add_column(string header, string binding_path)
        {
            if (VertexTableDataGrid != null && header != null && binding_path != null)
            {
                DataGridTextColumn column = new DataGridTextColumn();
                column.Header = header;
                // The binding path is resolved against each row's data item.
                column.Binding = new Binding(binding_path);
                VertexTableDataGrid.Columns.Add(column);
            }
        }
    }
}
