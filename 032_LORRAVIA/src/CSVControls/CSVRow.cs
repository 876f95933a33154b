using System.Collections.Generic;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// One line of a delimited text file as the CSV importer previews it: the split cells, and the
    /// first cells again as dat1 to dat20 for the preview grid, which builds its columns from the
    /// properties named "dat" and a one-based column number.
    /// </summary>
    public class CSVRow
    {
        public CSVRow(int index_, IEnumerable<string> cells)
        {
            IndexOneBased = index_;
            row_data = new List<string>(cells);
        }

        /// <summary>
        /// The cells of the line, in file order; a column index from the importer (zero-based)
        /// indexes this list.
        /// </summary>
        public List<string> row_data { get; }

        /// <summary>
        /// Line number in the file, counting from 1.
        /// </summary>
        public int IndexOneBased { get; }

        /// <summary>
        /// The cell of the one-based column, or null past the end of the line.
        /// </summary>
        private string cell(int column) => column <= row_data.Count ? row_data[column - 1] : null;

        public string dat1 => cell(1);
        public string dat2 => cell(2);
        public string dat3 => cell(3);
        public string dat4 => cell(4);
        public string dat5 => cell(5);
        public string dat6 => cell(6);
        public string dat7 => cell(7);
        public string dat8 => cell(8);
        public string dat9 => cell(9);
        public string dat10 => cell(10);
        public string dat11 => cell(11);
        public string dat12 => cell(12);
        public string dat13 => cell(13);
        public string dat14 => cell(14);
        public string dat15 => cell(15);
        public string dat16 => cell(16);
        public string dat17 => cell(17);
        public string dat18 => cell(18);
        public string dat19 => cell(19);
        public string dat20 => cell(20);
    }
}
