/*
 * Loads point geometry and single numeric columns from a CSV whose header row names its columns,
 * and reads date-named columns from a header list. ReutechReader gets the header names, and a
 * SensorDataFileReader finds the E[m], N[m] and RL[m] columns. It loads those columns row by row
 * into a DataTable through its ReadRowData callback and turns each row into a point; later calls
 * reread the file for one named column. SensorDataDatetimeReader parses the headers matching a
 * date pattern into AllDates and finds a given date's column by binary search to read its values.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Geometry;
using LORRAVIA.IO.Shapefiles;

namespace LORRAVIA.IO.CSV
{
    public class ReutechReader
    {
        /// <summary>
        /// The three headers whose columns become each point's coordinates. SensorDataFileReader
        /// accepts exactly three.
        /// </summary>
        private static HashSet<string> s_EssentialColumns;

        static ReutechReader()
        {
            s_EssentialColumns = new HashSet<string>
            {
                "E[m]",
                "N[m]",
                "RL[m]",
            };
        }

        public const string RELATIVE_RANGE_COLUMN_NAME = "Rel.Range[mm]";
        public const string AVERAGE_VELOCITY_COLUMN_NAME = "Avg.Vel[mm/h]";
        public const string VELOCITY_DELAT_COLUMN_NAME = "Vel.Delta[mm/h]";

        private SensorDataFileReader _preloader;

        public List<Point4D> GeometryPoints
        {
            get
            {
                // Throws NullReferenceException until PreloadFile has run, since _preloader is
                // only created there.
                return _preloader.GeometryPoints;
            }
        }
        public void PreloadFile(string file_name)
        {
            // Header names are read with a start row of 1 and later matched exactly against the
            // essential columns.
            IReadOnlyList<string> allColumns =
                    CSVFileReader.GetAllColumns(file_name, 1);
            // A new reader is created on each call, so preloading another file replaces the
            // earlier points instead of adding to them.
            _preloader = new SensorDataFileReader(allColumns, s_EssentialColumns);
            _preloader.PreloadSensorDataFile(file_name);
        }
        public List<double> GetPropertyValues(string file_name, string column_name)
        {
            // The file is read again for this column; the values line up with GeometryPoints row
            // by row only when file_name is the file given to PreloadFile.
            return _preloader.GetColumnValues(file_name, column_name);
        }

    }

    /// <summary>
    /// Keeps one file's header list, loads its three geometry columns into points, and reads any
    /// other column on demand by name.
    /// </summary>
    public class SensorDataFileReader
    {
        private HashSet<string> _geometryColumns;
        private const int GEOMETRY_COLUMNS_NUM = 3;
        private const int NOT_FOUND_COLUMNS_INDEX = -1;
        public IReadOnlyList<string> AllColumns { get; }

        // Contains categorized column names for Reutech.
        private DataTable _geometryDT = new DataTable();

        // Contains all indices for each categorized column. The indices correspond to positions in the _allColumns list.
        private List<int> _geometryColumnIndices = new List<int>();

        // Column name for the selected displacement  column
        public string DisplacementColumnText { get; private set; }

        public List<Point4D> GeometryPoints { get; } = new List<Point4D>();

        public SensorDataFileReader(IReadOnlyList<string> all_columns,
            HashSet<string> geometry_columns,
            HashSet<string> selectable_columns = null)
        { 
            // Points are built from cells 0 to 2 of each row, so exactly three geometry names are
            // required.
            if (geometry_columns == null || geometry_columns.Count != GEOMETRY_COLUMNS_NUM)
            {
                throw new ArgumentException("Geometry columns are null or don't match expected layout.");
            }
            _geometryColumns = geometry_columns;
            AllColumns = all_columns ?? throw new ArgumentNullException("Null columns.");
        }

        /// <summary>
        /// Meant to run once per instance. A second run would re-add the same DataTable column
        /// names, which DataTable rejects, and would append to GeometryPoints.
        /// </summary>
        public void PreloadSensorDataFile(string file_name)
        {
            // Columns come out in file order, not set order, so the first geometry header in the
            // file becomes X. With N[m] before E[m] in the file, X would hold the N[m] values.
            CategorizeColumns(out var geometry_columns);
            foreach (var column_tuple in geometry_columns)
            {
                _geometryDT.Columns.Add(new DataColumn(column_tuple.Item1));
                _geometryColumnIndices.Add(column_tuple.Item2);
            }
            // ReadRowData is the per-row callback. With _geometryColumnIndices as its target
            // columns, DataTable cell i comes from source column _geometryColumnIndices[i].
            CSVFileReader.LoadDataRows(file_name, _geometryDT, _geometryColumnIndices, ReadRowData);
            SetGeometryPoints();

            Console.WriteLine("Preloaded.");
        }
        /// <summary>
        /// Headers match only by exact equality, and a header that appears twice is added twice.
        /// </summary>
        private void CategorizeColumns(out List<Tuple<string, int>> geometry_columns)
        {
            geometry_columns = new List<Tuple<string, int>>();
            for (int c = 0; c < AllColumns.Count; c++)
            {
                var column = AllColumns[c];

                if (_geometryColumns.Contains(column))
                {
                    geometry_columns.Add(new Tuple<string, int>(column, c));
                }
            }
        }

        /// <summary>
        /// Read a CSV file's data for target rows and target columns and store in a DataTable 
        /// </summary>
        private void ReadRowData(DataRow row, string[] column_data,
            IReadOnlyList<int> target_columns)
        {
            for (int i = 0; i < target_columns.Count; i++)
            {
                // Get target column index
                int target_col_index = target_columns[i];

                double val;
                // Parsing uses the invariant culture, and a value that cannot be parsed becomes 0
                // rather than null, so a bad cell gives a point or value of 0.
                row[i] = double.TryParse(column_data[target_col_index],
                    System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out val) ? val : 0;
            }
        }

        /// <summary>
        /// One point per loaded row, in file order, so point k pairs with value k from
        /// GetColumnValues for the same file.
        /// </summary>
        private void SetGeometryPoints()
        {
            for (int i = 0; i < _geometryDT.Rows.Count; ++i)
            {
                GeometryPoints.Add(MakePointFromDataRow(_geometryDT.Rows[i]));
            }
        }

        private static Point4D MakePointFromDataRow(DataRow row)
        {
            // Uses the three-value Point4D constructor and needs all three geometry columns to
            // have been found, since it reads cells 0, 1 and 2.
            return new Point4D(Convert.ToDouble(row[0]), Convert.ToDouble(row[1]), Convert.ToDouble(row[2]));
        }
        public List<double> GetColumnValues(string file_name, string column_name)
        {
            // Each call reads the file again and returns one value per loaded row, with unparsable
            // cells as 0.
            int itemIdx = GetColumnIndex(column_name);
            if (itemIdx == NOT_FOUND_COLUMNS_INDEX)
            {
                throw new ArgumentException("Column not found.");
            }

            DataTable column_dt = new DataTable();
            column_dt.Columns.Add(column_name);
            List<int> columns_indices = new List<int> { itemIdx };
            CSVFileReader.LoadDataRows(file_name, column_dt, columns_indices, ReadRowData);

            List<double> values = new List<double>();
            for (int i = 0; i < column_dt.Rows.Count; ++i)
            {
                values.Add(Convert.ToDouble(column_dt.Rows[i][0]));
            }
            return values;
        }
        private int GetColumnIndex(string column_name)
        {
            for (int i = 0; i < AllColumns.Count; ++i)
            {
                // Matching is by substring, and the first header containing the name wins; a short
                // name such as Vel picks whichever of Avg.Vel[mm/h] or Vel.Delta[mm/h] comes
                // first.
                if (AllColumns[i].Contains(column_name))
                {
                    return i;
                }
            }
            return NOT_FOUND_COLUMNS_INDEX;
        }

    }

    /// <summary>
    /// Finds the date-named columns in a header list and reads the values of one of them.
    /// </summary>
    public class SensorDataDatetimeReader
    {
        /// <summary>
        /// Lets a caller rewrite a header before ParseExact; a null unifier leaves headers as they
        /// are.
        /// </summary>
        public delegate string DateStringUnifier(string value);

        private DateStringUnifier _unifier;
        /// <summary>
        /// Index of the first header matching the pattern, or -1 when none matches.
        /// </summary>
        public int FirstDateColumnIndex { get; }
        /// <summary>
        /// Holds dates from every matching header at or after FirstDateColumnIndex, in header
        /// order. Non-matching headers in between are skipped, so a list position differs from the
        /// column index whenever such a header sits among the dates.
        /// </summary>
        public List<DateTime> AllDates { get; }
        string DATE_FORMAT = "yyyyMMdd";
        private readonly System.Text.RegularExpressions.Regex _dateRegex;
        private IReadOnlyList<string> _allColumns;
        private const int NOT_FOUND_DATE_INDEX = -1;
        public SensorDataDatetimeReader(IReadOnlyList<string> all_columns, System.Text.RegularExpressions.Regex date_regex, DateStringUnifier unifier, string date_format = "yyyyMMdd")
        {
            // Assigned before GetAllDates runs, so the headers are parsed with the caller's format
            // and not the yyyyMMdd default.
            DATE_FORMAT = date_format;
            _dateRegex = date_regex;
            _unifier = unifier;
            _allColumns = all_columns;
            FirstDateColumnIndex = GetFirstDayIndex(all_columns, date_regex);
            AllDates = GetAllDates(all_columns);
        }

        private int GetFirstDayIndex(IReadOnlyList<string> all_Columns, System.Text.RegularExpressions.Regex date_regex)
        {
            for (int i = 0; i < all_Columns.Count; ++i)
            {
                if (IsDate(all_Columns[i]))
                {
                    return i;
                }
            }
            return NOT_FOUND_DATE_INDEX;
        }

        private bool IsDate(string value)
        {
            // Match succeeds on any substring match, so only the pattern's own anchors make this a
            // whole-header check.
            return _dateRegex.Match(value).Success;
        }
        private List<DateTime> GetAllDates(IReadOnlyList<string> all_columns)
        {
            List<DateTime> all_dates = new List<DateTime>();
            if (FirstDateColumnIndex == NOT_FOUND_DATE_INDEX)
            {
                return all_dates;
            }
            for (int i = FirstDateColumnIndex; i < all_columns.Count; ++i)
            {
                // Get current day
                string current = all_columns[i];

                // Check if current day is a date
                if (IsDate(current))
                {
                    all_dates.Add(MakeDateFromString(current));
                }
            }
            return all_dates;
        }

        private DateTime MakeDateFromString(string value)
        {
            string unified_value = value;
            if (_unifier != null)
            {
                unified_value = _unifier(value);
            }
            // Throws FormatException when a header fits the pattern but not the format, such as a
            // month of 13. Because AllDates is built in the constructor, that exception escapes
            // the constructor.
            return DateTime.ParseExact(unified_value, DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Returns one value per loaded row of the date's column, with null for DBNull cells. An
        /// unknown date gives an empty list after a console message. How each cell is parsed is
        /// left to row_reader.
        /// </summary>
        public List<double?> GetDateValues(string file_name, DateTime date,
            CSVFileReader.RowDataReader row_reader, int start_row = 1)
        {
            if (string.IsNullOrEmpty(file_name))
            {
                throw new ArgumentException("File name is null or empty.");
            }
            if (row_reader == null)
            {
                throw new ArgumentNullException("Row reader is null.");
            }

            List<double?> values = new List<double?>();
            GetDateColumnNameAndIndex(date, out string column_name, out int column_index);
            if (column_index == NOT_FOUND_DATE_INDEX)
            {
                System.Console.WriteLine("Target date not found.");
                return values;
            }

            DataTable column_dt = new DataTable();
            column_dt.Columns.Add(column_name);
            List<int> columns_indices = new List<int> { column_index };
            CSVFileReader.LoadDataRows(file_name, column_dt, columns_indices, row_reader, start_row);

            for (int i = 0; i < column_dt.Rows.Count; ++i)
            {
                // DBNull means row_reader left the cell unset.
                if (column_dt.Rows[i][0].GetType() == typeof(DBNull))
                {
                    values.Add(null);
                }
                else
                {
                    values.Add(Convert.ToDouble(column_dt.Rows[i][0]));
                }
            }
            return values;
        }

        /// <summary>
        /// Given a date, returns the name of a column representing that date and the index of that column among the columns of the source file  
        /// </summary>
        private void GetDateColumnNameAndIndex(DateTime date, out string column_name, out int column_index)
        {
            // An empty name and -1 are the not-found result that GetDateValues checks.
            column_name = "";
            column_index = NOT_FOUND_DATE_INDEX;
            if (FirstDateColumnIndex == NOT_FOUND_DATE_INDEX)
            {
                return;
            }

            // Binary search

            int begin_index = FirstDateColumnIndex;
            // The search assumes every header from FirstDateColumnIndex to the last column is a
            // date, in ascending order; a non-date header at a midpoint makes MakeDateFromString
            // throw. Example: FirstDateColumnIndex 3 with ten columns gives a first midpoint of (3
            // + 9) / 2 = 6.
            int end_index = _allColumns.Count - 1;
            while (begin_index <= end_index)
            {
                int mid = (begin_index + end_index) / 2;
                DateTime date_at_mid = MakeDateFromString(_allColumns[mid]);
                if (date == date_at_mid)
                {
                    column_name = _allColumns[mid];
                    column_index = mid;
                    return;
                }
                else if (date > date_at_mid)
                {
                    // The target is later, so the search continues in the columns right of mid.
                    begin_index = mid + 1;
                }
                else
                {
                    // The target is earlier, so the search continues in the columns left of mid.
                    end_index = mid - 1;
                }
            }

        }
    }
}
