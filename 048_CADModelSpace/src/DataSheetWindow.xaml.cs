/*
 * A modal spreadsheet dialog collects tabular input: the constructors load a file, start empty or
 * fill the active worksheet from a double array, and Initialize resets the designated data and the
 * caller-supplied validation lists. When OK is pressed, GetDesignatedData reads the embedded
 * DataSheetControl's DesignateBy to gather cell sets from the selection, the active worksheet or
 * every worksheet. ValidateDesignatedData then runs built-in, per-cell and whole-data checks, and
 * on success the workbook is saved to FileName if one was given and DialogResult becomes true.
 * Callers then read DesignatedData or, when the numeric and rectangular checks were registered,
 * DesignatedDataAsRectangularNumeric.
 */
namespace CADModelSpace
{
    using DevExpress.Spreadsheet;
    using DevExpress.Xpf.Spreadsheet;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using static CADModelSpace.DataSheetControl;
    using File = Alphaleonis.Win32.Filesystem.File;

    /// <summary>
    /// Interaction logic for DataSheetWindow.xaml
    /// </summary>
    public partial class DataSheetWindow : Window
    {
        /// <summary>
        /// Per-cell check, run on every designated cell that is neither empty nor in error.
        /// Returning false fails validation, and an empty errmsg is replaced by a generic message
        /// naming the cell and the condition's list index.
        /// </summary>
        public delegate bool ValidCellCondition(DevExpress.Spreadsheet.Cell c, out string errmsg);
        /// <summary>
        /// Whole-data check, run once on all designated cell sets and only after every cell passed;
        /// its messages are handled the same way as the per-cell checks.
        /// </summary>
        public delegate bool ValidDataCondition(IList<IEnumerable<DevExpress.Spreadsheet.Cell>> d, out string errmsg);
        /// <summary>
        /// One cell collection per designated selection or worksheet, cleared and refilled each
        /// time OK is pressed.
        /// </summary>
        public IList<IEnumerable<Cell>> DesignatedData { get; private set; }
        /// <summary>
        /// Empty after Initialize, so callers add conditions such as IsCellNumeric before the
        /// window is shown.
        /// </summary>
        public IList<ValidCellCondition> ValidCellConditions { get; set; }
        public IList<ValidDataCondition> ValidDataConditions { get; set; }

        /// <summary>
        /// Cell condition that passes only numeric values; its message gives the cell's row and
        /// column indices.
        /// </summary>
        public static bool IsCellNumeric(Cell c, out string errmsg)
        {
            errmsg = c.Value.IsNumeric ? string.Empty : $"Cell [{c.RowIndex}, {c.ColumnIndex}]is not numeric.";
            return c.Value.IsNumeric;
        }
        /// <summary>
        /// Data condition: within each set every row must hold the same number of cells, every
        /// column must hold the same number, and the per-row count must equal the number of
        /// distinct columns. All sets must also share one column count. Cells
        /// (0,0),(0,1),(1,0),(1,1) give row counts {2,2} and column counts {2,2}, and 2 equals the
        /// 2 columns, so they pass; dropping (1,1) gives row counts {2,1} and fails. Indices need
        /// not be contiguous.
        /// </summary>
        public static bool IsDataRectangular(IList<IEnumerable<Cell>> data, out string errmsg)
        {
            // Only the first set is tested for emptiness here. A later empty set produces no
            // counts, so Distinct().Count() is 0 and the test below fails it before First() is
            // reached.
            if (!(data.Any() && data.First().Any()))
            {
                errmsg = $"Data is empty or not rectangular.";
                return false;
            }
            errmsg = string.Empty;

            int count = -1; // column count of the first data set, negative until set.

            foreach (var cells in data)
            {
                Dictionary<int, int> rowsCounts = new Dictionary<int, int>();
                Dictionary<int, int> colsCounts = new Dictionary<int, int>();

                // count cells per row and per column
                foreach (var c in cells)
                {
                    // row
                    if (!rowsCounts.ContainsKey(c.RowIndex)) { rowsCounts[c.RowIndex] = 0; }
                    rowsCounts[c.RowIndex]++;
                    // column
                    if (!colsCounts.ContainsKey(c.ColumnIndex)) { colsCounts[c.ColumnIndex] = 0; }
                    colsCounts[c.ColumnIndex]++;
                }

                if (rowsCounts.Values.Distinct().Count() != 1 || colsCounts.Values.Distinct().Count() != 1 ||
                    rowsCounts.Values.First() != colsCounts.Count)
                {
                    errmsg = $"Data not rectangular.";
                    return false;
                }

                // at this point the rows and columns are equal, 
                // now check they are equal to the rest iteroated data sets.
                if (count < 0)
                {
                    // The first set fixes the column count that every later set is compared with;
                    // row counts may differ between sets.
                    count = colsCounts.Count();
                    continue;
                }
                if (count != colsCounts.Count())
                {
                    errmsg = $"Data not rectangular.";
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returned without a leading dot.
        /// </summary>
        public static string GetDefaultFileExtension()
        {
            return "xlsx";
        }

        public DataSheetWindow(
            Window parent,
            string title)
        {
            this.InitializeComponent();

            this.Title = title;
            // With an empty file name nothing is loaded and OK saves nothing.
            this.FileName = "";
            // Initialize uses SSControl, so it must run after InitializeComponent.
            this.Initialize();
        }
        public DataSheetWindow(
            Window parent, 
            string title,
            string filename)
        {
            this.InitializeComponent();

            this.Title = title;
            // The file is loaded only if it exists, but OK saves to this path either way.
            this.FileName = filename;
            this.Initialize();
        }
        /// <summary>
        /// Chains to the title-only constructor, so no file is loaded or saved. The value data[i,j]
        /// goes to the active worksheet cell at row index i and column index j, so data[1,0] lands
        /// at row 1, column 0.
        /// </summary>
        public DataSheetWindow(
            Window parent,
            string title,
            double[,] data) :
            this(parent, title)
        {
            if (data.Rank != 2) { return; }

            var worksheet = this.SSControl.SpreadSheet.ActiveWorksheet;
            int rowMax = data.GetLength(0);
            int colMax = data.GetLength(1);
            for (int i = 0; i < rowMax; i++)
            {
                for (int j = 0; j < colMax; j++)
                {
                    double dvalue = data[i,j];
                    worksheet.Cells[i, j].SetValue(dvalue);
                }
            }
        }

        /// <summary>
        /// Converts the designated cells to rows of doubles, but only when both IsCellNumeric and
        /// IsDataRectangular are registered; otherwise it returns an empty list. Delegates to the
        /// same static method compare equal, so the new ones built here match the registered ones.
        /// The checks are not re-run, so the method relies on OK having validated the data. Each
        /// set's distinct row and column indices are sorted and mapped to 0-based positions, so a
        /// set covering rows 3–4 and columns 2–3 becomes rows 0–1 and columns 0–1.
        /// </summary>
        public IList<IList<double>> DesignatedDataAsRectangularNumeric()
        {
            var returnData = new List<IList<double>>(this.DesignatedData.Count);

            if (!this.ValidCellConditions.Contains(new ValidCellCondition(DataSheetWindow.IsCellNumeric)) ||
                !this.ValidDataConditions.Contains(new ValidDataCondition(DataSheetWindow.IsDataRectangular)))
            {
                return returnData; // return empty lists
            }

            // note since we verified it is numeric and rectangular the below should be good.
            foreach (var cells in this.DesignatedData)
            {
                // get sorted indicies of rows and cols
                var rowIndicies = new HashSet<int>();
                var colIndicies = new HashSet<int>();
                foreach (var c in cells)
                {
                    rowIndicies.Add(c.RowIndex);
                    colIndicies.Add(c.ColumnIndex);
                }
                var rows = rowIndicies.ToList(); rows.Sort();
                var rowsIndex = new Dictionary<int, int>();
                for (int i = 0; i < rows.Count(); i++) { rowsIndex[rows[i]] = i; }
                var cols = colIndicies.ToList(); cols.Sort();
                var colsIndex = new Dictionary<int, int>();
                for (int i = 0; i < cols.Count(); i++) { colsIndex[cols[i]] = i; }

                // populate data
                var data = new double[rows.Count, cols.Count];
                foreach (var c in cells)
                {
                    int row = rowsIndex[c.RowIndex];
                    int col = colsIndex[c.ColumnIndex];
                    data[row, col] = c.Value.NumericValue;
                }

                // A zero-filled rows-by-columns grid that is then overwritten from the cells; a
                // rectangular set fills every slot.
                var list = Enumerable.Range(0, rows.Count).Select(r =>
                Enumerable.Range(0, cols.Count).Select(c => 0.0).ToList()).ToList();

                foreach (var c in cells)
                {
                    int row = rowsIndex[c.RowIndex];
                    int col = colsIndex[c.ColumnIndex];
                    list[row][col] = c.Value.NumericValue;
                }

                // Rows of each set are appended in order, so two worksheets of 2 rows each give 4
                // rows.
                returnData.AddRange(list);
            }
            return returnData;
        }

        /// <summary>
        /// Path loaded at start and written on OK; an empty value means no file.
        /// </summary>
        private string FileName { get; set; }
        /// <summary>
        /// Set only in selection mode, and cleared each time data is gathered.
        /// </summary>
        private CellRange DesignatedRange { get; set; }

        /// <summary>
        /// Resets the state shared with GetDesignatedData and the validation methods. The condition
        /// lists start empty, so with no conditions added only the empty-cell and error-cell checks
        /// apply.
        /// </summary>
        private void Initialize()
        {
            this.DesignatedData = new List<IEnumerable<Cell>>();
            this.DesignatedRange = null;
            this.ValidCellConditions = new List<ValidCellCondition>();
            this.ValidDataConditions = new List<ValidDataCondition>();

            if (!string.IsNullOrEmpty(this.FileName) && File.Exists(this.FileName))
            {
                this.SSControl.SpreadSheet.LoadDocument(this.FileName);
            }
        }

        /// <summary>
        /// Fills DesignatedData according to the control's current DesignateBy. A selection with no
        /// existing cells leaves it empty rather than falling back to the worksheet. Worksheets
        /// without existing cells are skipped, so ValidateDesignatedData then reports that there is
        /// no designated data.
        /// </summary>
        private void GetDesignatedData()
        {
            this.DesignatedData.Clear();
            this.DesignatedRange = null;

            if (this.SSControl.DesignateBy == DesignateDataMethod.SELECTION)
            {
                CellRange selection = this.SSControl.SpreadSheet.Selection;
                if (selection.ExistingCells.Any())
                {
                    this.DesignatedData.Add(selection.ExistingCells);
                    this.DesignatedRange = this.SSControl.SpreadSheet.Selection;
                    return;
                }
            }
            else if (this.SSControl.DesignateBy == DesignateDataMethod.ACTIVE_WORKSHEET)
            {
                var worksheet = this.SSControl.SpreadSheet.ActiveWorksheet;
                if (worksheet.GetExistingCells().Any())
                {
                    this.DesignatedData.Add(worksheet.GetExistingCells());
                }
            }
            else if (this.SSControl.DesignateBy == DesignateDataMethod.WORKBOOK)
            {
                // Adds one entry per non-empty worksheet, in document order.
                foreach (var worksheet in this.SSControl.SpreadSheet.Document.Worksheets)
                {
                    if (worksheet.GetExistingCells().Any())
                    {
                        this.DesignatedData.Add(worksheet.GetExistingCells());
                    }
                }
            }
            else
            {
                _ = DevExpress.Xpf.Core.DXMessageBox.Show(
                  messageBoxText: $"Unhandled designation method.",
                  "Error",
                  MessageBoxButton.OK,
                  icon: MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Collects every problem into one message rather than stopping at the first. Empty or
        /// error cells are reported and skip the cell conditions, each cell condition runs on the
        /// remaining cells, and the data conditions run only if no cell-level message was produced.
        /// Messages are joined with no separator, and the result is true exactly when the message
        /// stays empty.
        /// </summary>
        private bool ValidateDesignatedData(out string errmsg)
        {
            errmsg = string.Empty;

            if (!this.DesignatedData.Any()) 
            { 
                errmsg = "No designated data. Please check designation method and data is what is intended."; 
                return false; 
            }

            foreach (var cells in this.DesignatedData)
            {
                foreach (var c in cells)
                {
                    if (c.Value.IsEmpty)
                    {
                        errmsg += $"Cell [{c.RowIndex}, {c.ColumnIndex}]is empty.";
                        continue;
                    }
                    else if (c.Value.IsError)
                    {
                        errmsg += $"Cell [{c.RowIndex}, {c.ColumnIndex}]is in error.";
                        continue;
                    }
                    else
                    {
                        // individual cell conditions
                        foreach (var cell in ValidCellConditions)
                        {
                            string condmsg;
                            // A failing condition always adds text, a generic message if it
                            // supplied none, which is what makes the final emptiness test
                            // reliable.
                            if (!cell.Invoke(c, out condmsg))
                            {
                                errmsg += string.IsNullOrEmpty(condmsg) ? $"Cell [{c.RowIndex}, {c.ColumnIndex}]" +
                                    $"invalid condition {ValidCellConditions.IndexOf(cell)}." : condmsg;
                                continue;
                            }
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(errmsg))
            {
                foreach (var cells in ValidDataConditions)
                {
                    string condmsg;
                    if (!cells.Invoke(DesignatedData, out condmsg))
                    {
                        errmsg += string.IsNullOrEmpty(condmsg) ? $"Data has invalid condition " +
                                    $"{ValidDataConditions.IndexOf(cells)}." : condmsg;
                        continue;
                    }
                }
            }
            return string.IsNullOrEmpty(errmsg);
        }

        /// <summary>
        /// Data is gathered and validated before anything is written, so invalid input leaves the
        /// file untouched and keeps the dialog open with the errors shown.
        /// </summary>
        private void OkayButtonHandler(object sender, RoutedEventArgs args)
        {
            this.GetDesignatedData();
            if (this.ValidateDesignatedData(out string errmsg))
            {
                if (!string.IsNullOrEmpty(this.FileName))
                {
                    // Creates or truncates the file, then closes the stream so SaveDocument can
                    // write the workbook to the same path.
                    using (FileStream fs = File.Create(this.FileName))
                    {
                        fs.Close();
                        this.SSControl.SpreadSheet.SaveDocument(this.FileName);
                    }
                }

                // After a true result, callers read DesignatedData.
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                _ = DevExpress.Xpf.Core.DXMessageBox.Show(messageBoxText: $"{errmsg}",
                    "Invalid data",
                    MessageBoxButton.OK,
                    icon: MessageBoxImage.Asterisk);
            }
        }
        private void CancelButtonHandler(object sender, RoutedEventArgs args)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
