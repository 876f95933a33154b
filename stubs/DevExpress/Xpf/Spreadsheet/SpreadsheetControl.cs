// Stand-in for DevExpress.Xpf.Spreadsheet.SpreadsheetControl (outside library not served by any
// registry): edits the cells of the active worksheet of its Document in a WPF data grid (columns
// A to Z); the cells the user selects make up Selection. Documents are read and written as .xlsx
// (cell values only).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Spreadsheet;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Spreadsheet
{
    /// <summary>
    /// Shows the workbook in a grid of 26 columns and at least 500 rows (more when cells lie
    /// further down), rebuilt at construction and by LoadDocument; the Selection box is built from
    /// the grid's selected cells.
    /// </summary>
    public class SpreadsheetControl : Control
    {
        private const int ShownRows = 500;
        private const int ShownColumns = 26;

        private readonly DataGrid _grid = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            SelectionUnit = DataGridSelectionUnit.Cell
        };

        static SpreadsheetControl()
        {
            TemplateProperty.OverrideMetadata(typeof(SpreadsheetControl), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><Border x:Name='PART_Host'/></ControlTemplate>")));
        }

        public SpreadsheetControl()
        {
            for (int i = 0; i < ShownColumns; i++)
                _grid.Columns.Add(new DataGridTextColumn { Header = ((char)('A' + i)).ToString(), Binding = new Binding("[" + i + "]") });
            _grid.LoadingRow += (s, e) => e.Row.Header = (e.Row.GetIndex() + 1).ToString();
            Document = new Workbook();
            ShowSheet();
        }

        public Settings Settings { get; set; }

        public Workbook Document { get; private set; }

        public Worksheet ActiveWorksheet
        {
            // Always the first worksheet in this stub, unlike DevExpress, where it is the sheet
            // the user has made active.
            get { return Document.Worksheets[0]; }
        }

        /// <summary>The smallest range holding the selected cells (the first cell when none is selected).</summary>
        public CellRange Selection
        {
            get
            {
                var cells = _grid.SelectedCells.Where(c => c.Item is SheetRow && c.Column != null).ToList();
                if (cells.Count == 0)
                    return new CellRange(ActiveWorksheet, 0, 0, 0, 0);
                var rows = cells.Select(c => ((SheetRow)c.Item).RowIndex).ToList();
                var columns = cells.Select(c => _grid.Columns.IndexOf(c.Column)).ToList();
                return new CellRange(ActiveWorksheet, rows.Min(), columns.Min(), rows.Max(), columns.Max());
            }
        }

        public void LoadDocument(string fileName)
        {
            var workbook = new Workbook();
            XlsxFile.Load(workbook, fileName);
            Document = workbook;
            ShowSheet();
        }

        public void SaveDocument(string fileName)
        {
            _grid.CommitEdit(DataGridEditingUnit.Row, true);
            XlsxFile.Save(Document, fileName);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Host") is Border host)
                host.Child = _grid;
        }

        private void ShowSheet()
        {
            var sheet = ActiveWorksheet;
            int rows = System.Math.Max(ShownRows, sheet.GetExistingCells().Select(c => c.RowIndex + 1).DefaultIfEmpty(0).Max());
            _grid.ItemsSource = Enumerable.Range(0, rows).Select(i => new SheetRow(sheet, i)).ToList();
        }
    }
}
