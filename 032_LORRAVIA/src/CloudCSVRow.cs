/*
 * Holds one row of tabular data: the raw cell strings, eight text fields each paired with a
 * numeric field, a change flag and a one-based index. The constructor only creates an empty cell
 * list, clears the flag and stores the given index unchanged.
 */
using System.Collections.Generic;
using Eyeshot3DView;

namespace LORRAVIA
{
    public class CloudCSVRow
    {

        public System.Collections.Generic.List<string> row_data { get; set; }

        public string data1 { get; set; }
        public double v1;

        public string data2 { get; set; }
        public double v2;

        public string data3 { get; set; }
        public double v3;

        public string data4 { get; set; }
        public double v4;

        public string data5 { get; set; }
        public double v5;

        public string data6 { get; set; }
        public double v6;

        public string data7 { get; set; }
        public double v7;

        public string data8 { get; set; }
        public double v8;

        /// <summary>
        /// Starts false in the constructor, and nothing here sets it true.
        /// </summary>
        public bool dirty;

        public int IndexOneBased { get; set; }

        public CloudCSVRow(int index_)
        {
            row_data = new System.Collections.Generic.List<string>();
            dirty = false;
            IndexOneBased = index_;
        }
    }
}
