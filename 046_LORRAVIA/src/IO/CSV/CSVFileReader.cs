using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace LORRAVIA.IO.CSV
{
    public static class CSVFileReader
    {
        /// <summary>
        /// Any of the three characters splits a field. Quoted fields are not handled, so a
        /// delimiter inside one splits it.
        /// </summary>
        private static readonly char[] Delimiters = { ',', ';', '\t' };

        public delegate void RowDataReader(DataRow row, string[] column_data, IReadOnlyList<int> target_columns);

        /// <summary>
        /// The headers on line <paramref name="header_row"/> (counted from 1).
        /// </summary>
        public static IReadOnlyList<string> GetAllColumns(string file_path, int header_row = 1)
        {
            /**
            It gets headers from csv file.
            */
            List<string> headers = new List<string>();
            // A file that cannot be opened throws before the try block. A read failure is only
            // logged and returns an empty list.
            FileStream filestream = new FileStream(file_path, FileMode.Open, FileAccess.Read);
            var file = new StreamReader(filestream, Encoding.Default);
            try
            {
                for (int i = 1; i < header_row; i++)
                    file.ReadLine();
                // An empty file makes ReadLine return null; that is caught and logged.
                headers = file.ReadLine().Split(Delimiters).ToList();
            }
            catch (Exception)
            {
                System.Console.WriteLine("Reading csv file columns failed.");
            }
            finally
            {
                file.Close();
                filestream.Close();
            }
            return headers;
        }

        /// <summary>
        /// Skips the lines up to and including the header line <paramref name="header_row"/>
        /// (counted from 1), then hands every following line to the reader callback to fill one
        /// new row.
        /// </summary>
        public static void LoadDataRows(string file_path, DataTable dt, IReadOnlyList<int> csv_target_columns, RowDataReader reader, int header_row = 1)
        {
            /**
            It loads data into the DataTable.
            */
            if (file_path == null || dt == null || csv_target_columns == null || reader == null)
                throw new ArgumentNullException("Null arguments.");

            FileStream filestream = new FileStream(file_path, FileMode.Open, FileAccess.Read);
            var file = new StreamReader(filestream, Encoding.Default);
            bool first_line = false;
            try
            {
                string line;
                for (int i = 1; i < header_row; i++)
                    file.ReadLine();
                while ((line = file.ReadLine()) != null)
                {
                    if (!first_line)
                    {
                        first_line = true;
                        continue;
                    }

                    var res = line.Split(Delimiters);

                    DataRow row = dt.NewRow();
                    reader(row, res, csv_target_columns);

                    dt.Rows.Add(row);
                }
            }
            catch (Exception e)
            {
                // Any error stops loading but keeps the rows already added, and "Data loaded." is
                // still printed.
                Console.WriteLine(e.Message);
            }
            finally
            {
                file.Close();
                filestream.Close();
            }
            Console.WriteLine("Data loaded.");
        }

        /// <summary>
        /// The cells of column <paramref name="column"/> (counted from 1) on the lines after the
        /// header line <paramref name="header_row"/> (counted from 1); a line without that column
        /// gives an empty cell.
        /// </summary>
        public static List<string> GetColumn(string file_path, int column, int header_row = 1)
        {
            var cells = new List<string>();
            var dt = new DataTable();
            dt.Columns.Add();
            LoadDataRows(file_path, dt, new[] { column - 1 }, (row, column_data, target_columns) =>
            {
                int c = target_columns[0];
                row[0] = c >= 0 && c < column_data.Length ? column_data[c] : "";
            }, header_row);
            foreach (DataRow row in dt.Rows)
                cells.Add(row[0] as string ?? "");
            return cells;
        }
    }
}
