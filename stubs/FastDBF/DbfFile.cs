// Stand-in for DbfFile (outside library not served by any registry): a dBASE table opened for
// reading, with the reading handed on to the served NetTopologySuite.IO.Esri.Shapefile. Open reads
// every record; ReadValue gives a cell as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using NetTopologySuite.IO.Esri.Dbf;

namespace SocialExplorer.IO.FastDBF
{
    public class DbfFile
    {
        private readonly Encoding _encoding;
        private readonly List<string[]> _records = new List<string[]>();

        public DbfFile(Encoding encoding)
        {
            _encoding = encoding;
        }

        public DbfHeader Header { get; private set; }

        /// <summary>
        /// Reads the table's columns and records. Only reading modes are offered.
        /// </summary>
        public void Open(string path, FileMode mode)
        {
            if (mode != FileMode.Open && mode != FileMode.OpenOrCreate)
            {
                throw new NotSupportedException("Only reading an existing table is offered.");
            }

            _records.Clear();
            var columns = new List<DbfColumn>();
            using (var reader = new DbfReader(path, _encoding))
            {
                foreach (var field in reader.Fields)
                {
                    columns.Add(new DbfColumn(field.Name));
                }

                while (reader.Read(out bool deleted))
                {
                    var values = new string[reader.Fields.Count];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = ToText(reader.Fields[i].Value);
                    }
                    _records.Add(values);
                }
            }

            Header = new DbfHeader(columns, (uint)_records.Count);
        }

        public void Close()
        {
            _records.Clear();
        }

        /// <summary>
        /// The value of a cell as text, null for an empty cell; false when the row or column is
        /// outside the table.
        /// </summary>
        public bool ReadValue(int rowIndex, int columnIndex, out string result)
        {
            result = null;
            if (rowIndex < 0 || rowIndex >= _records.Count || columnIndex < 0 || columnIndex >= _records[rowIndex].Length)
            {
                return false;
            }

            result = _records[rowIndex][columnIndex];
            return true;
        }

        /// <summary>
        /// Numbers with a point, as dBASE stores them; dates as the table stores them (yyyyMMdd);
        /// logicals as T or F.
        /// </summary>
        private static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case DateTime date:
                    return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                case bool logical:
                    return logical ? "T" : "F";
                case double number:
                    return number.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString().TrimEnd();
            }
        }
    }
}
