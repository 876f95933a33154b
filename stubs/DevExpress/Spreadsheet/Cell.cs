// Stand-in for DevExpress.Spreadsheet.Cell (outside library not served by any registry):
// one cell of a worksheet, at RowIndex and ColumnIndex (both from 0).
using System.Globalization;

namespace DevExpress.Spreadsheet
{
    public class Cell
    {
        internal Cell(Worksheet worksheet, int rowIndex, int columnIndex)
        {
            Worksheet = worksheet;
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Value = CellValue.Empty;
        }

        public Worksheet Worksheet { get; }

        public int RowIndex { get; }

        public int ColumnIndex { get; }

        public CellValue Value { get; private set; }

        public void SetValue(double value)
        {
            Value = CellValue.FromNumber(value);
        }

        /// <summary>Takes text that reads as a number as that number.</summary>
        public void SetValue(string text)
        {
            double number;
            Value = double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                ? CellValue.FromNumber(number)
                : CellValue.FromText(text);
        }

        internal void SetValue(CellValue value)
        {
            Value = value ?? CellValue.Empty;
        }
    }
}
