// Part of the stand-in for the outside library DevExpress WPF (not served by any registry): one
// row of a worksheet as the spreadsheet's data grid edits it; the indexer is the text of a cell.
using DevExpress.Spreadsheet;

namespace DevExpress.StandIn
{
    internal class SheetRow
    {
        public SheetRow(Worksheet worksheet, int rowIndex)
        {
            Worksheet = worksheet;
            RowIndex = rowIndex;
        }

        public Worksheet Worksheet { get; }

        public int RowIndex { get; }

        public string this[int columnIndex]
        {
            get { return Worksheet.Cells[RowIndex, columnIndex].Value.ToString(); }
            set { Worksheet.Cells[RowIndex, columnIndex].SetValue(value); }
        }
    }
}
