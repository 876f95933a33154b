// Stand-in for DevExpress.Spreadsheet.Worksheet (outside library not served by any registry):
// a named sheet of cells.
using System.Collections.Generic;

namespace DevExpress.Spreadsheet
{
    public class Worksheet
    {
        internal Worksheet(string name)
        {
            Name = name;
            Cells = new CellCollection(this);
        }

        public string Name { get; }

        public CellCollection Cells { get; }

        /// <summary>The cells that hold a value, row by row.</summary>
        public IEnumerable<Cell> GetExistingCells()
        {
            return Cells.Existing;
        }
    }
}
