using System.Collections.Generic;

namespace LORRAVIA
{
    public partial class ImportDataPointsWindow
    {
        /// <summary>
        /// One row of text cells read from a data file, indexed by column from 0. Reading a column
        /// past the end gives an empty cell; writing one past the end adds empty cells up to it.
        /// </summary>
        public class DataRow
        {
            private readonly List<string> _cells = new List<string>();

            /// <summary>
            /// The number of cells in the row.
            /// </summary>
            public int Count => _cells.Count;

            public string this[int column]
            {
                get { return column < _cells.Count ? _cells[column] : string.Empty; }
                set
                {
                    while (_cells.Count <= column)
                        _cells.Add(string.Empty);
                    _cells[column] = value;
                }
            }
        }
    }
}
