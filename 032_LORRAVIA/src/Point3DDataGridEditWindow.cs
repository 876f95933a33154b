/*
 * Edits a list of 3D points as text rows in a data grid, with an optional two-column mode that
 * reads rows as coordinates on a plane. PointStrings holds the editable text: AddPoints adds
 * GlobalOffset to each point on the way in, and GetPointsFromPointStrings subtracts it on the way
 * out, so the grid shows offset coordinates while Points holds plain ones. The grid itself comes
 * from a derived class through InitializeComponentInternal. Until that call, methods that check
 * VertexTableDataGrid for null skip their grid work. toggle_2d swaps between three and two columns
 * and rewrites every row by projecting onto, or lifting from, UVPlane.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA.CSVControls;
using devDept.Geometry;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using Application = System.Windows.Application;

namespace LORRAVIA
{
    public class Point3DDataGridEditWindow : ModelessGeometryCreationWindow
    {
        public List<Point3D> Points { get; protected set; }
        /// <summary>
        /// Every row is kept as strings, so unparseable input survives in the grid until it is read
        /// back.
        /// </summary>
        public DelayedObservableCollection<ObservableVertex3DText> PointStrings { get; protected set; }
        protected UserInterface.LORRAVIADataGrid VertexTableDataGrid { get; set; }

        /// <summary>
        /// vertexTable_CellEditEnding compares a row's background to this brush by reference, so a
        /// row only counts as selected when it holds this exact instance.
        /// </summary>
        public virtual SolidColorBrush CellSelectedBrush { get; protected set; } = new(System.Windows.Media.Colors.PaleVioletRed);
        public virtual SolidColorBrush CellDeselectedBrush { get; protected set; } = new(Colors.White);

        /// <summary>
        /// Only this property, not EnableUVMode, selects the two-coordinate branch in
        /// GetPointsFromPointStrings and IsAnyPointNumerical. It stays false unless a derived class
        /// overrides it.
        /// </summary>
        protected virtual bool UVModeEnabled { get { return false; } }

        protected List<ObservableVertex3DText> dataGridCopyPaste = new();

        public Point3DDataGridEditWindow(System.Windows.Window parent, Vector3D offset, string title, List<Point3D> initialPoints = null, bool enableUVMode = false, Plane uvPlane = null) : base(parent, offset, false)
        {
            // PointStrings must exist before AddPoints runs below, since AddPoints appends to it.
            // The grid is still null here, so AddPoints skips its refresh.
            PointStrings = new DelayedObservableCollection<ObservableVertex3DText>();
            this.Title = title;

            if (initialPoints != null)
            {
                AddPoints(initialPoints);
            }

            UVPlane = uvPlane;
            EnableUVMode = enableUVMode;
        }

        protected void InitializeComponentInternal(UserInterface.LORRAVIADataGrid dataGrid)
        {
            VertexTableDataGrid = dataGrid;
        }

        /// <summary>
        /// Example: point (1,2,3) with GlobalOffset (10,0,0) becomes the row "11","2","3". Numbers
        /// are formatted with the current culture, the same culture double.TryParse uses when
        /// reading them back.
        /// </summary>
        public void AddPoints(List<Point3D> points)
        {
            foreach (Point3D point in points)
            {
                //I want the global view to return the offsets added to each point
                Point3D pointword = point + GlobalOffset;
                PointStrings.Add(new ObservableVertex3DText(pointword.X.ToString(), pointword.Y.ToString(), pointword.Z.ToString()));
            }

            VertexTableDataGrid?.ForceDataGridRefresh();
        }

        /// <summary>
        /// With eliminateInvalidPoints true, unparseable rows are dropped and the list can be
        /// shorter than the grid. With false, a null stands in for each such row so indices stay
        /// aligned. Example: rows (11,2,3) and (a,2,3) with offset (10,0,0) give [(1,2,3)] or
        /// [(1,2,3), null].
        /// </summary>
        public List<Point3D> GetPointsFromPointStrings(bool eliminateInvalidPoints) //take each pointstring and translate it to an actual point on the bottom. if eliminateinvalidpoints = false, returns null instead
        {
            List<Point3D> lp = new List<Point3D>();

            //use the plane if possible, to resolve arbitrary 2d points
            if (UVModeEnabled && UVPlane != null)
            {
                foreach (ObservableVertex3DText p in PointStrings)
                {
                    // In this branch the third column is ignored and the two values go straight to
                    // UVPlane.PointAt with no GlobalOffset applied.
                    if (double.TryParse(p.X, out double x) && double.TryParse(p.Y, out double y))
                    {
                        lp.Add(UVPlane.PointAt(new Point2D(x, y)));
                    }
                    else if (!eliminateInvalidPoints)
                    {
                        lp.Add(null);
                    }
                }
            }
            else
            {
                foreach (ObservableVertex3DText p in PointStrings)
                {
                    if (p.IsNumerical(out double[] points))
                    {
                        // Subtracting the offset undoes what AddPoints added.
                        lp.Add(new Point3D(points[0] - GlobalOffset.X, points[1] - GlobalOffset.Y, points[2] - GlobalOffset.Z));
                    }
                    else if (!eliminateInvalidPoints)
                    {
                        lp.Add(null);
                    }
                }
            }

            return lp;
        }

        /// <summary>
        /// Returns true at the first row that parses under the active mode. An empty table gives
        /// false.
        /// </summary>
        protected bool IsAnyPointNumerical() //checker function for derived classes
        {
            if (UVModeEnabled && UVPlane != null)
            {
                foreach (ObservableVertex3DText p in PointStrings)
                {
                    if (double.TryParse(p.X, out double x) && double.TryParse(p.Y, out double y))
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (ObservableVertex3DText p in PointStrings)
                {
                    if (p.IsNumerical(out double[] points))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region event handlers

        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // Invalid rows are dropped before Okay runs, so Points only holds parsed points.
            Points = GetPointsFromPointStrings(true);
            Okay();

            Close();
        }

        protected void importButton(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new();
            openFileDialog.Filter = "Points (*.txt; *.csv; *.xyz)|*.txt; *.csv; *.xyz|" + "All files (*.*)|*.*";
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (VertexTableDataGrid != null)
                {
                    // The current column count, not UVModeEnabled, decides whether the file is
                    // read as X/Y/Z or as U/V.
                    if (VertexTableDataGrid.Columns.Count == 3) //3d, x y z
                    {
                        CSVImporterConstructor constructor = new CSVImporterConstructor(openFileDialog.FileName, 1, new string[] { "X", "Y", "Z" });
                        constructor.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
                        RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(constructor, true, false);

                        if (constructor.DialogResult)
                        {
                            ReadCSVDataAsPoint3D reader = new(openFileDialog.FileName);
                            reader.SetDelimiters(constructor.Delimiters);

                            reader.AssignColumnToX(constructor.GetColumnIndex("X"));
                            reader.AssignColumnToY(constructor.GetColumnIndex("Y"));
                            reader.AssignColumnToZ(constructor.GetColumnIndex("Z"));
                            reader.NumberOfLinesToSkip = constructor.RowsToSkip;

                            // Imported values are appended as read, with no GlobalOffset added,
                            // unlike AddPoints.
                            using (WaitCursor _ = new WaitCursor())
                            {
                                List<PointXYZ> l = new();
                                reader.GetDataFromFile(l);

                                foreach (PointXYZ point in l)
                                {
                                    PointStrings.Add(new ObservableVertex3DText(point.X.ToString(), point.Y.ToString(), point.Z.ToString()));
                                }

                                VertexTableDataGrid.Items.Refresh();
                            }
                        }
                    }
                    else if (VertexTableDataGrid.Columns.Count == 2) //overloaded for UV
                    {
                        CSVImporterConstructor constructor = new CSVImporterConstructor(openFileDialog.FileName, 1, new string[] { "U", "V" });
                        constructor.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
                        RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(constructor, true, false);

                        if (constructor.DialogResult)
                        {
                            ReadCSVDataAsPoint3D reader = new(openFileDialog.FileName);
                            reader.SetDelimiters(constructor.Delimiters);

                            reader.AssignColumnToX(constructor.GetColumnIndex("U"));
                            reader.AssignColumnToY(constructor.GetColumnIndex("V"));
                            reader.NumberOfLinesToSkip = constructor.RowsToSkip;

                            using (WaitCursor _ = new WaitCursor())
                            {
                                List<PointXYZ> l = new();
                                reader.GetDataFromFile(l);

                                foreach (PointXYZ point in l)
                                {
                                    // The U and V values are read into the reader's X and Y slots,
                                    // and the third column is left empty to match the two-column
                                    // grid.
                                    PointStrings.Add(new ObservableVertex3DText(point.X.ToString(), point.Y.ToString(), ""));
                                }

                                VertexTableDataGrid.Items.Refresh();
                            }

                        }
                    }
                }
            }
        }

        protected void exportButton(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Not implemented");
        }

        //this is for when cellvalue and row/column are screwy
        protected void vertexTable_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e) //this event handler handles deselecting cells whenever it's time to.
        {
            // This is a reference comparison against CellSelectedBrush, so it resets a row painted
            // with that brush to the deselected one.
            if (e.Row.Background == CellSelectedBrush)
            {
                e.Row.Background = CellDeselectedBrush;
            }
        }

        protected void row_header(object sender, DataGridRowEventArgs args)
        {
            //something will break: +1. Just a teensy off by one
            args.Row.Header = (args.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        /// Copy must run before the delete, because deleting first would leave nothing selected to
        /// copy.
        /// </summary>
        protected void dataGridCut(object sender, EventArgs args)
        {
            ApplicationCommands.Copy.Execute(null, VertexTableDataGrid);
            dataGridDelete(null, null);
        }

        protected void dataGridInsert(object sender, EventArgs args)
        {
            // If nothing is selected, index 0 is used, so a new (0,0,0) row goes at the top.
            // Otherwise the new row is inserted before the first index in the returned list.
            List<int> selectedRows = VertexTableDataGrid.GetSelectedRows();
            if (selectedRows.Count == 0) //force the first if it's empty
            {
                selectedRows.Add(0);
            }

            if (selectedRows.Count > 0) //if not count, force 0 in the function
            {
                int smallestIndex = selectedRows[0];
                PointStrings.Insert(smallestIndex, new ObservableVertex3DText("0", "0", "0"));
                VertexTableDataGrid.Items.Refresh();
            }
        }

        protected void dataGridDelete(object sender, EventArgs args)
        {
            // The rows are chosen by index from the selection set, and the grid is refreshed
            // afterwards because the collection is changed directly.
            PointStrings.DeleteIndexedItems(VertexTableDataGrid.GetSelectedRowsHashSet());
            VertexTableDataGrid.Items.Refresh();
        }

        protected void dataGridAppend(object sender, EventArgs args)
        {
            int toAppend = 0;
            RowsToAppendWindow showDialog = new(this);
            // Rows are added in the Closing handler, and only when the dialog reports
            // ModelessResult. A cancelled dialog, or a count of zero or less, adds nothing.
            showDialog.Closing += (target, a) =>
            {
                RowsToAppendWindow t = target as RowsToAppendWindow;

                if (t.ModelessResult) //okay was pressed
                {
                    toAppend = t.Number;

                    for (int i = 0; i < toAppend; i++)
                    {
                        PointStrings.Add(new ObservableVertex3DText("0", "0", "0"));
                    }

                    VertexTableDataGrid.Items.Refresh();
                }
            };

            // ShowDialog blocks, so the rows are already appended when this method returns.
            showDialog.ShowDialog();
        }

        private void remove_column(int index)
        {
            // Only the upper bound is checked, so an index past the last column does nothing.
            if (VertexTableDataGrid != null && index < VertexTableDataGrid.Columns.Count)
            {
                VertexTableDataGrid.Columns.RemoveAt(index);
            }
        }

        private void add_column(string header, string binding_path)
        {
            if (VertexTableDataGrid != null)
            {
                if (header != null && binding_path != null)
                {
                    DataGridTextColumn col = new DataGridTextColumn();

                    col.Header = header;
                    // The binding path names a property of ObservableVertex3DText, such as "Z", so
                    // the new column edits that field of each row.
                    col.Binding = new Binding(binding_path);

                    VertexTableDataGrid.Columns.Add(col);
                }
            }
        }

        public Plane UVPlane { get; private set; }
        public bool EnableUVMode { get; private set; } //allows toggling between 2d and 3d point input mode

        /// <summary>
        /// Works in two passes. First it builds one projected entry per row, with null for
        /// non-numeric rows, so that indices line up with PointStrings. Then it writes the results
        /// back. Z is cleared on every row, and non-numeric rows become blank. With no UVPlane
        /// nothing changes.
        /// </summary>
        protected void convert_to_2d()
        {
            List<Point2D> projected;

            if (UVPlane != null)
            {
                projected = new List<Point2D>();

                foreach (ObservableVertex3DText p in PointStrings)
                {
                    if (p.IsNumerical(out double[] points))
                    {
                        // GlobalOffset is removed before projecting, so the plane sees the same
                        // coordinates that GetPointsFromPointStrings would return.
                        Point3D toProject = new Point3D(points[0] - GlobalOffset.X, points[1] - GlobalOffset.Y, points[2] - GlobalOffset.Z);
                        projected.Add(UVPlane.Project(toProject));
                    }
                    else
                    {
                        projected.Add(null);
                    }
                }

                for (int i = 0; i < PointStrings.Count; i++)
                {
                    ObservableVertex3DText pt = PointStrings[i];

                    if (projected[i] != null)
                    {
                        pt.X = projected[i].X.ToString();
                        pt.Y = projected[i].Y.ToString();
                    }
                    else
                    {
                        pt.X = "";
                        pt.Y = "";
                    }

                    pt.Z = "";
                }
            }
        }

        /// <summary>
        /// Reverse of convert_to_2d: each parseable U,V pair is lifted to a 3D point with
        /// UVPlane.PointAt, and GlobalOffset is added back for display. For example, a point
        /// (1,2,0) with offset (10,0,0) shows as "11","2","0". Rows that don't parse are blanked in
        /// all three columns.
        /// </summary>
        protected void convert_to_3d()
        {
            
            if (UVPlane != null)
            {
                List<Point3D> unprojected = new List<Point3D>();

                foreach (ObservableVertex3DText p in PointStrings)
                {
                    if (double.TryParse(p.X, out double u) && double.TryParse(p.Y, out double v))
                    {
                        Point3D toOutput = UVPlane.PointAt(new Point2D(u, v));
                        unprojected.Add(toOutput);
                    }
                    else
                    {
                        unprojected.Add(null);
                    }
                }

                for (int i = 0; i < PointStrings.Count; i++)
                {
                    ObservableVertex3DText pt = PointStrings[i];

                    if (unprojected[i] != null)
                    {
                        pt.X = (unprojected[i].X + GlobalOffset.X).ToString();
                        pt.Y = (unprojected[i].Y + GlobalOffset.Y).ToString();
                        pt.Z = (unprojected[i].Z + GlobalOffset.Z).ToString();
                    }
                    else
                    {
                        pt.X = "";
                        pt.Y = "";
                        pt.Z = "";
                    }
                }
            }
        }

        protected string CustomColumn1Header { get; set; }
        protected string CustomColumn2Header { get; set; }
        protected string CustomColumn3Header { get; set; }

        /// <summary>
        /// A non-empty custom header wins. Otherwise the default is chosen by column count: 2 gives
        /// "U", any other count gives "X".
        /// </summary>
        protected string GetColumn1Header(int numColumns)
        {
            if (!string.IsNullOrEmpty(CustomColumn1Header)) return CustomColumn1Header;
            else
            {
                return GetColumn1DefaultHeader(numColumns);
            }
        }

        protected string GetColumn2Header(int numColumns)
        {
            if (!string.IsNullOrEmpty(CustomColumn2Header)) return CustomColumn2Header;
            else
            {
                return GetColumn2DefaultHeader(numColumns);
            }

        }
        protected string GetColumn3Header()
        {
            if (!string.IsNullOrEmpty(CustomColumn3Header)) return CustomColumn3Header;
            else
            {
                return GetColumn3DefaultHeader();
            }
        }
        protected string GetColumn1DefaultHeader(int numColumns)
        {
            return numColumns == 2 ? "U" : "X";
        }

        protected string GetColumn2DefaultHeader(int numColumns)
        {
            return numColumns == 2 ? "V" : "Y";
        }

        protected string GetColumn3DefaultHeader()
        {
            return "Z";
        }

        /// <summary>
        /// toggles between 2d and 3d mode, if possible, assuming uv mode is enabled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void toggle_2d(object sender, EventArgs args)
        {
            if (VertexTableDataGrid != null)
            {
                //3 to 2, because it's a natural assumption that if I enable 2d mode I no longer need to deal with 3d information
                if (VertexTableDataGrid.Columns.Count == 3)
                {
                    // The headers are renamed before the Z column is removed, and the text is
                    // converted after, so each step sees the layout it expects.
                    VertexTableDataGrid.Columns[0].Header = GetColumn1Header(2);
                    VertexTableDataGrid.Columns[1].Header = GetColumn2Header(2);
                    remove_column(2);
                    convert_to_2d();
                }
                else if (VertexTableDataGrid.Columns.Count == 2)
                {
                    VertexTableDataGrid.Columns[0].Header = GetColumn1Header(3);
                    VertexTableDataGrid.Columns[1].Header = GetColumn2Header(3);
                    // The added Z column binds to the "Z" property, which convert_to_3d then fills
                    // for each row.
                    add_column(GetColumn3Header(), "Z");
                    convert_to_3d();
                }
            }
        }

        #endregion
    }
}
