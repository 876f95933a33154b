// Stand-in for DevExpress.Spreadsheet.CellRange (outside library not served by any registry):
// a rectangle of cells of a worksheet (rows and columns from 0, ends included).
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Spreadsheet
{
    public class CellRange
    {
        public CellRange(Worksheet worksheet, int topRowIndex, int leftColumnIndex, int bottomRowIndex, int rightColumnIndex)
        {
            Worksheet = worksheet;
            TopRowIndex = topRowIndex;
            LeftColumnIndex = leftColumnIndex;
            BottomRowIndex = bottomRowIndex;
            RightColumnIndex = rightColumnIndex;
        }

        public Worksheet Worksheet { get; }

        public int TopRowIndex { get; }

        public int LeftColumnIndex { get; }

        public int BottomRowIndex { get; }

        public int RightColumnIndex { get; }

        /// <summary>The cells of the range that hold a value, row by row.</summary>
        public IEnumerable<Cell> ExistingCells
        {
            get
            {
                return Worksheet.GetExistingCells().Where(c =>
                    c.RowIndex >= TopRowIndex && c.RowIndex <= BottomRowIndex &&
                    c.ColumnIndex >= LeftColumnIndex && c.ColumnIndex <= RightColumnIndex).ToList();
            }
        }
    }
}
