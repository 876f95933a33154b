// Stand-in for Sheet (outside library not served by any registry): one worksheet of an XmlBook,
// with zero-based rows and columns, handed on to the served ClosedXML.
using System.Globalization;
using ClosedXML.Excel;

namespace libxl
{
    public class Sheet
    {
        private readonly IXLWorksheet _sheet;

        internal Sheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }

        public string name => _sheet.Name;

        /// <summary>
        /// One past the last row that holds a value; 0 for an empty sheet.
        /// </summary>
        public int lastRow()
        {
            return _sheet.LastRowUsed()?.RowNumber() ?? 0;
        }

        /// <summary>
        /// One past the last column that holds a value; 0 for an empty sheet.
        /// </summary>
        public int lastCol()
        {
            return _sheet.LastColumnUsed()?.ColumnNumber() ?? 0;
        }

        /// <summary>
        /// The cell as the sheet shows it (a number or date as its formatted text); null for an
        /// empty cell.
        /// </summary>
        public string readStr(int row, int col)
        {
            IXLCell cell = _sheet.Cell(row + 1, col + 1);
            XLCellValue value = cell.Value;
            if (value.IsBlank)
            {
                return null;
            }
            if (value.IsText)
            {
                return value.GetText();
            }
            return cell.GetFormattedString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The number in the cell (a date as its serial number); 0 for any other cell.
        /// </summary>
        public double readNum(int row, int col)
        {
            XLCellValue value = _sheet.Cell(row + 1, col + 1).Value;
            if (value.IsNumber)
            {
                return value.GetNumber();
            }
            if (value.IsDateTime)
            {
                return value.GetDateTime().ToOADate();
            }
            return 0.0;
        }

        /// <summary>
        /// The kind of content in the cell; a number or a date is CELLTYPE_NUMBER, an empty cell
        /// CELLTYPE_EMPTY.
        /// </summary>
        public CellType cellType(int row, int col)
        {
            XLCellValue value = _sheet.Cell(row + 1, col + 1).Value;
            if (value.IsBlank)
            {
                return CellType.CELLTYPE_EMPTY;
            }
            if (value.IsText)
            {
                return CellType.CELLTYPE_STRING;
            }
            if (value.IsBoolean)
            {
                return CellType.CELLTYPE_BOOLEAN;
            }
            if (value.IsError)
            {
                return CellType.CELLTYPE_ERROR;
            }
            return CellType.CELLTYPE_NUMBER;
        }

        public bool writeStr(int row, int col, string value, Format format)
        {
            IXLCell cell = _sheet.Cell(row + 1, col + 1);
            cell.SetValue(value);
            format?.ApplyTo(cell.Style);
            return true;
        }

        /// <summary>
        /// Sets the width, in characters, of the columns colFirst to colLast.
        /// </summary>
        public bool setCol(int colFirst, int colLast, double width)
        {
            _sheet.Columns(colFirst + 1, colLast + 1).Width = width;
            return true;
        }

        /// <summary>
        /// Sets the height of a row, in points.
        /// </summary>
        public bool setRow(int row, double height)
        {
            _sheet.Row(row + 1).Height = height;
            return true;
        }
    }
}
