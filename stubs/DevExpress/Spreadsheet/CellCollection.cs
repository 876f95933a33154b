// Stand-in for DevExpress.Spreadsheet.CellCollection (outside library not served by any registry):
// the cells of a worksheet; a cell is made on first use.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Spreadsheet
{
    public class CellCollection
    {
        private readonly Worksheet _worksheet;
        private readonly Dictionary<long, Cell> _cells = new Dictionary<long, Cell>();

        internal CellCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public Cell this[int rowIndex, int columnIndex]
        {
            get
            {
                long key = ((long)rowIndex << 32) | (uint)columnIndex;
                Cell cell;
                if (!_cells.TryGetValue(key, out cell))
                {
                    cell = new Cell(_worksheet, rowIndex, columnIndex);
                    _cells[key] = cell;
                }
                return cell;
            }
        }

        /// <summary>The cells that hold a value, row by row.</summary>
        internal IEnumerable<Cell> Existing
        {
            get { return _cells.Values.Where(c => !c.Value.IsEmpty).OrderBy(c => c.RowIndex).ThenBy(c => c.ColumnIndex).ToList(); }
        }

        internal void Clear()
        {
            _cells.Clear();
        }
    }
}
