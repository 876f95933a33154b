/*
 * Reads a CSV of sensor points whose later columns hold one value per date, and exposes the point
 * geometry, the list of dates and each point's values for a chosen date. PreloadFile must run
 * first. It builds the geometry reader and the date reader from the header row, records where the
 * date columns begin and picks the displacement column name. Every property and GetValues go
 * through the readers it creates, so calling them earlier dereferences null. GetValues passes
 * ReadRowData to the date reader as its per-row parser.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using devDept.Geometry;
using LORRAVIA.IO.CSV;

namespace LORRAVIA.IO.CSV
{
    public class _3vGeomaticsReader
    {
        /// <summary>
        /// Date column names match eight digits followed by exactly one lowercase letter at the end
        /// of the name.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex DateRex;
        private static readonly HashSet<string> s_EssentialColumns;
        private int _firstDateColumnIdx;
        private SensorDataDatetimeReader _datesDataReader;
        private SensorDataFileReader _preloader;

        static _3vGeomaticsReader()
        {
            DateRex = new System.Text.RegularExpressions.Regex(@"\d{8}?[a-z]{1}$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline);
            s_EssentialColumns = new HashSet<string>() {"local_X", "local_Y", "elevation_meters"};
        }
        public List<Point4D> GeometryPoints => _preloader.GeometryPoints;
        public List<DateTime> AllDates => _datesDataReader.AllDates;
        public string DisplacementColumnText { get; private set; }

        public void PreloadFile(string file_name)
        {
            IReadOnlyList<string> all_columns = CSVFileReader.GetAllColumns(file_name, 1);
            _preloader = new SensorDataFileReader(all_columns, s_EssentialColumns, null);
            _preloader.PreloadSensorDataFile(file_name);

            _datesDataReader = new SensorDataDatetimeReader(all_columns, DateRex, UnifyDateString, "yyyyMMdd");
            _firstDateColumnIdx = _datesDataReader.FirstDateColumnIndex;

            foreach(string name in _preloader.AllColumns)
            {
                // The loop has no break, so when several columns contain displacement_ (other than
                // displacement_angle) the last one wins; with none the text stays null.
                if(name.Contains("displacement_") && name != "displacement_angle")
                {
                    DisplacementColumnText = name;
                }
            }
        }

        /// <summary>
        /// Drops the trailing letter so that the yyyyMMdd format given to the date reader can parse
        /// the rest; a name of eight digits and one letter is left with just the eight digits.
        /// </summary>
        private static string UnifyDateString(string value)
        {
            return value.Remove(value.Length - 1, 1);
        }

        /// <summary>
        /// i indexes the output row while col indexes the split line, so the row holds the target
        /// columns in the order they were given; a cell that does not parse goes to the fallback
        /// below.
        /// </summary>
        private void ReadRowData(DataRow row, string[] column_data, IReadOnlyList<int> target_columns)
        {
            for (int i = 0; i < target_columns.Count; i++)
            {
                int col = target_columns[i];
                // Parsed with the invariant culture, so the decimal separator is a dot on any
                // machine.
                if (!double.TryParse(column_data[col], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
                {
                    SetInvalidDateDisplacementRowData(row, column_data, col);
                    continue;
                }

                row[i] = value;
            }
        }

        /// <summary>
        /// Walks left from the failing column down to the first date column, retrying the start
        /// column first, and writes the first value that parses into the row's first field. If
        /// nothing parses in that range, only a console line is written and that field is not set.
        /// </summary>
        private void SetInvalidDateDisplacementRowData(DataRow row, string[] column_data, int current_column)
        {
            bool success = false;
            for (; current_column >= _firstDateColumnIdx; current_column--)
            {
                if (double.TryParse(column_data[current_column], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
                {
                    row[0] = value;
                    success = true;
                    break;
                }
            }

            if (!success)
            {
                Console.WriteLine("Cannot fix.");
            }
        }

        /// <summary>
        /// Null entries from the date reader are dropped, so once any is removed the positions in
        /// this list no longer match those in GeometryPoints.
        /// </summary>
        public List<double> GetValues(string file_name, DateTime selected_date)
        {
            return _datesDataReader.GetDateValues(file_name, selected_date, ReadRowData, 1)
                .Where(x=>x.HasValue)
                .Select(x=>Convert.ToDouble(x))
                .ToList();
        }
    }

}
