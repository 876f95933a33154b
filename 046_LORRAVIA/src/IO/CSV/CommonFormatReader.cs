/*
 * Loads a sensor CSV in which each data line holds one property of one point across many date
 * columns, and turns one chosen property over a chosen date range into 4D points. The constructor
 * first learns from the row names how many consecutive lines make up one point. It then parses the
 * date headers through SensorDataDatetimeReader and loads every line's numbers into AllData.
 * Callers set SelectedProperty and the begin and end dates, then call SetAllNonEmptyDates or
 * UpdatePoints. UpdatePoints builds GeometryPoints and hands them to the subclass's
 * PostProcessGeometryPoints. Subclasses supply the coordinate line names, the date pattern and
 * format, and that final step.
 */
using LORRAVIA.IO.Shapefiles;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
namespace LORRAVIA.IO.CSV
{
    /// Base class for reading CSV files containing deformation monitoring data
    public abstract class CommonFormatReader
    {
        // Variables - Protected
        protected string SourceWKTString;
        protected string FileName;
        /// <summary>
        /// When set before UpdatePoints, the subclasses read this file as the WKT source system for
        /// reprojection; null or empty skips reprojection.
        /// </summary>
        public string PRJFileName;
        protected Units GeometryUnits;

        /// <summary>
        /// Rebuilt on every UpdatePoints call and then possibly replaced again by the subclass
        /// post-processing.
        /// </summary>
        public List<Point4D> GeometryPoints;
        /// <summary>
        /// Filled by SetAllNonEmptyDates in ascending order, with each date at most once.
        /// </summary>
        public List<DateTime> AllNonEmptyDates;

        private SensorDataDatetimeReader _datesDataReader;

        /// <summary>
        /// One array per data line, holding that line's cells after the first. Null marks an empty
        /// cell and 0 an unparsable one. A date's position in AllDates is used directly as the
        /// index into these arrays.
        /// </summary>
        private List<double?[]> AllData;

        /// <summary>
        /// Must be a key of Properties before UpdatePoints or SetAllNonEmptyDates run, or the
        /// dictionary lookup throws.
        /// </summary>
        public string SelectedProperty;
        /// <summary>
        /// UpdatePoints finds these by exact equality in AllDates, so they should be values taken
        /// from that list; EndSelectedDate is matched at its last occurrence.
        /// </summary>
        public DateTime BeginSelectedDate;
        public DateTime EndSelectedDate;
        protected abstract RequiredRowsNames requiredRows { get; }
        private static readonly char[] Delimiters = { ',', ';', '\t' };

        public enum PostProcessPointsResults
        {
            Success,
            Fail,
            None
        }

        /// <summary>
        /// Stays None until a PostProcessGeometryPoints run sets it.
        /// </summary>
        public PostProcessPointsResults postProcessResult = PostProcessPointsResults.None;

        protected class RequiredRowsNames
        {
            public string X;
            public string Y;
            public string Z;

            public string[] GetAllNames()
            {
                return new string[] { X, Y, Z };
            }
        }

        protected abstract Regex DateRex { get; }
        protected abstract string DateFormat { get; }

        // Variables - Public
        private Dictionary<string, int> RowsOffsets = new Dictionary<string, int>();

        /// <summary>
        /// Holds the same block offsets as RowsOffsets minus the three coordinate lines.
        /// SetProperties replaces this dictionary, and SelectedProperty is chosen from its keys.
        /// </summary>
        public Dictionary<string, int> Properties = new Dictionary<string, int>();

        /// <summary>
        /// Derived field initializers run before this base constructor, so requiredRows, DateRex
        /// and DateFormat already return the subclass values here. start_row already holds 2 from
        /// its initializer.
        /// </summary>
        public CommonFormatReader(string file_name, Units geometry_units)
        {
            FileName = file_name;
            GeometryUnits = geometry_units;
            // Runs before the data is read, so a file missing a coordinate line throws before
            // AllData is built.
            SetProperties(FileName);
            char[] remove_chars = { ' ', '"' };
            // Header cells are trimmed of spaces and quotes because the date patterns are anchored
            // and must match the whole cell.
            var all_date_columns = CSVFileReader.GetAllColumns(FileName, start_row)
                .Select(x => x.Trim(remove_chars)).ToList();
            if (all_date_columns.Count == 0)
            {
                throw new Exception("There was a problem reading the CSV file. Make sure it's correct.");
            }


            // UnifyDateString returns its input unchanged, so headers must already fit DateFormat
            // exactly.
            _datesDataReader = new SensorDataDatetimeReader(all_date_columns, DateRex,
                UnifyDateString, DateFormat);



            CreateAllDataList(FileName);
        }

        /// <summary>
        /// Dates parsed from the date headers in column order; no sorting is applied here.
        /// </summary>
        protected List<DateTime> AllDates => _datesDataReader.AllDates;

        protected char[] RemoveChars = { ' ', '"' };

        protected int start_row = 2;
        public void UpdatePoints()
        {
            // For each date index from BeginSelectedDate to EndSelectedDate, the value of every
            // AllData line at that index is appended, so each date contributes one full pass over
            // the lines. MakePointsFromList then cuts the list into blocks of RowsOffsets.Count.
            // Example: two points with four lines each and three dates give 8 values per date, 24
            // in all, or six candidate points.
            List<double?> geometry_points_list = new List<double?>();

            int beginIndex = AllDates.FindIndex(date => date == BeginSelectedDate);
            int endIndex = AllDates.FindLastIndex(date => date == EndSelectedDate);

            for (int i = beginIndex; i <= endIndex; i++)
            {
                // A line shorter than the index contributes null, which later drops that candidate
                // point.
                geometry_points_list.AddRange(Enumerable.Range(0, AllData.Count).Select(x => i < AllData[x].Length ? AllData[x][i] : null));
            }
            // GroupBy keeps source order inside each group, and later dates were appended later.
            // So Last keeps, for each X, Y, Z location, the point from the last date in the range.
            GeometryPoints = MakePointsFromList(geometry_points_list, SelectedProperty)
                .GroupBy(pt => new { pt.X, pt.Y, pt.Z })
                // Selecting the latest Z for given X, Y
                .Select((grp => grp.Last()))
                .ToList();

            // Subclasses may replace GeometryPoints here and set postProcessResult.
            PostProcessGeometryPoints();

        }
        protected abstract void PostProcessGeometryPoints();

        private static string UnifyDateString(string value)
        {
            return value;
        }

        /// <summary>
        /// Read a CSV file's data for target rows and target columns and store in a DataTable 
        /// </summary>
        private void ReadRowData(DataRow row, string[] column_data, IReadOnlyList<int> target_columns)
        {
            // Cell i of the DataRow receives source column target_columns[i]. Trimming spaces and
            // quotes first lets a quoted value such as "1,234.5" parse with its thousands
            // separator.
            for (int i = 0; i < target_columns.Count; i++)
            {
                // Get target column index
                int target_col_index = target_columns[i];
                // If the data is valid, cast to double and store in the table
                if (double.TryParse(column_data[target_col_index].
                    Trim(RemoveChars), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double data))
                {
                    row[i] = data;
                }
                else
                {
                    // Attempt to do corrections for incorrectly formatted data.
                    TryFixInvalidDateRowData(row, column_data, target_col_index, i);
                    continue;
                }
            }
        }

        /// <summary>
        /// i is the DataRow cell being filled, and current_column is the index into column_data.
        /// </summary>
        protected void TryFixInvalidDateRowData(DataRow row, string[] column_data, int current_column, int i)
        {
            // If the data is not valid, but not all whitespace, set it to zero.
            if (string.IsNullOrWhiteSpace(column_data[current_column].Trim(RemoveChars)))
            {
                // Should result in a null point when creating points.
            }
            else
            {
                // Else set to 0 as a best attempt.
                row[i] = 0;
            }
        }

        /// <summary>
        /// Reading errors are written to the console and swallowed, leaving AllData with the lines
        /// read so far. The finally block closes the reader and the stream in either case.
        /// </summary>
        private void CreateAllDataList(string file_name)
        {
            AllData = new List<double?[]>();
            FileStream fsRead = null;
            StreamReader msRead = null;

            try
            {
                string line;
                fsRead = new FileStream(file_name, FileMode.Open, FileAccess.Read);
                msRead = new StreamReader(fsRead, Encoding.Default);

                // Skips start_row - 1 lines. The first line read by the loop below is then also
                // skipped, which is the header line at start_row.
                for (int i = 1; i < start_row; i++)
                {
                    line = msRead.ReadLine();
                }
                var first = true;
                while ((line = msRead.ReadLine()) != null)
                {
                    if (first)
                    {
                        first = false;
                        continue;
                    }
                    // Cells are split on comma, semicolon or tab, and the first cell is dropped,
                    // so array index 0 holds the line's second cell.
                    var data = line.Split(Delimiters);
                    AllData.Add(data.Skip(1).Select((data_str =>
                    {
                        var s = data_str.Trim(RemoveChars);

                        if (!double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double data_value))
                        {
                            // Text that fails to parse, such as n/a, becomes 0 unless
                            // CollectionUtil.Empty reports it empty, in which case it becomes
                            // null.
                            return CollectionUtil.Empty(s) ? (double?) null : 0;
                        }

                        return data_value;
                    })).ToArray());
                }
            }
            catch (Exception excpt)
            {
                Console.WriteLine(excpt.Message);
            }
            finally
            {
                if (msRead != null)
                {
                    msRead.Close();
                }
                if (fsRead != null)
                {
                    fsRead.Close();
                }
            }

        }

        /// <summary>
        /// value_list is read in blocks of RowsOffsets.Count values, in the same order as one
        /// point's lines. X, Y, Z and the chosen property are taken from each block by their
        /// offsets, and a block with any of those four null is skipped. An unknown property throws
        /// KeyNotFoundException from the Properties lookup.
        /// </summary>
        public List<Point4D> MakePointsFromList(List<double?> value_list, string property)
        {
            int arbitrary_property_index = Properties[property];
            int rows_count = RowsOffsets.Count;

            // A partial block would shift every later read, so the length must be an exact
            // multiple of the block size.
            if (value_list.Count % rows_count != 0)
            {
                throw new ArgumentException("Value list must have length that is a multiple of " + rows_count + " .");
            }

            List<Point4D> retval = new List<Point4D>();
            for (int i = 0; i < value_list.Count; i += rows_count)
            {
                double? x_nullable = value_list[i + RowsOffsets[requiredRows.X]];
                double? y_nullable = value_list[i + RowsOffsets[requiredRows.Y]];
                double? z_nullable = value_list[i + RowsOffsets[requiredRows.Z]];
                double? arbitrary_prop_nullable = value_list[i + arbitrary_property_index];

                if (!x_nullable.HasValue || !y_nullable.HasValue || !z_nullable.HasValue || !arbitrary_prop_nullable.HasValue)
                {
                    continue;
                }

                retval.Add(new Point4D(Convert.ToDouble(x_nullable), Convert.ToDouble(y_nullable),
                    Convert.ToDouble(z_nullable), Convert.ToDouble(arbitrary_prop_nullable)));

            }
            return retval;
        }

        /// <summary>
        /// A date is kept when at least one point has non-null X, Y, Z and selected-property values
        /// at that date's index. The inner loop stops at the first such point, so each date is
        /// added once. SelectedProperty must be set first.
        /// </summary>
        public void SetAllNonEmptyDates()
        {
            AllNonEmptyDates = new List<DateTime>();
            // Skip required rows
            int requiredRowCount = RowsOffsets.Count;
            var selectedRowIndex = Properties[SelectedProperty];
            for (int i = 0; i < AllDates.Count; i++)
            {
                for (int j = 0; j < AllData.Count; j += requiredRowCount)
                {
                    var xData = AllData[j + RowsOffsets[requiredRows.X]];
                    var yData = AllData[j + RowsOffsets[requiredRows.Y]];
                    var zData = AllData[j + RowsOffsets[requiredRows.Z]];

                    var desiredRow = AllData[j + selectedRowIndex];

                    // A line shorter than the date index counts as empty for that point.
                    if (i >= xData.Length || i >= yData.Length || i >= zData.Length || i >= desiredRow.Length)
                    {
                        continue;
                    }
                    var x = xData[i];
                    var y = yData[i];
                    var z = zData[i];
                    
                    var target = desiredRow[i];
                    if (!x.HasValue || !y.HasValue || !z.HasValue || !target.HasValue)
                    {
                        continue;
                    }

                    AllNonEmptyDates.Add((AllDates[i]));
                    break;
                }
            }
            // Sorting makes the result ascending even when the headers are not.
            AllNonEmptyDates.Sort();
        }

        /// <summary>
        /// Each row name becomes the text after its last '#', trimmed, and names are numbered 0, 1,
        /// 2 and so on into RowsOffsets until one repeats, which marks the next point's block.
        /// Example: 1#Easting, 1#Northing, 1#Elevation, 1#Disp, 2#Easting gives offsets 0 to 3 and
        /// stops at the second Easting, so one point spans four lines.
        /// </summary>
        private void SetProperties(string file_name)
        {
            List<string> row_names = CSVFileReader.GetColumn(file_name, 1, start_row);
            if (CollectionUtil.Empty(row_names))
            {
                // With no names, RowsOffsets stays empty and the required-line check below is
                // never reached.
                return;
            }
            int i = 0;
            foreach (var s in row_names)
            {
                // A name without '#' is used whole, because LastIndexOf returns -1 and the
                // substring then starts at 0.
                var prop = s.Substring(s.LastIndexOf('#') + 1).Trim(RemoveChars);
                if (RowsOffsets.ContainsKey(prop))
                {
                    break;
                }

                RowsOffsets.Add(prop, i);
                i++;
            }

            string[] missingRequired = requiredRows.GetAllNames().Where(row => !RowsOffsets.Keys.Contains(row)).ToArray();

            if (!CollectionUtil.Empty(missingRequired))
            {
                throw new Exception("The CSV file doesn't contain the following required rows: " +
                                    string.Join(", ", missingRequired) +
                                    ". Make sure it's correct and try again.");

            }

            // Every non-coordinate name keeps its original block offset, so Properties values
            // index directly into a point's block.
            Properties = RowsOffsets
                .Where(row => requiredRows.X != row.Key && requiredRows.Y != row.Key && requiredRows.Z != row.Key)
                .ToDictionary((kv => kv.Key), (kv => kv.Value)); 
        }

    }


}
