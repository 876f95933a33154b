/*
 * Reads a dBASE attribute table whose columns are point properties followed by one deformation
 * column per date. The constructor opens the file and scans the header once. That scan notes the
 * property columns, loads the heights, finds the first date column and then loads the date list.
 * Later calls read whole columns by index from the still-open file until CloseFile is called. Date
 * lookups require the date columns to be sorted by name from the first date column to the last
 * column. Value readers return null instead of a partial list at the first bad row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using SocialExplorer.IO.FastDBF;

namespace LORRAVIA.IO.Shapefiles.TreAltamira
{
    public class DbfFileReader
    {
        public const string HeightColumnName = "HEIGHT";
        public const string AccelerationColumnName = "ACC";
        public const string VelocityColumnName = "VEL";
        public const string VelocityVerticalColumnName = "VEL_V";
        public const string VelocityEastwardColumnName = "VEL_E";

        /// <summary>
        /// Records are decoded with Windows code page 1252.
        /// </summary>
        private const int EncodingCodePage = 1252;
        private const int NON_EXIST_CODE = -1;
        private static readonly HashSet<string> s_PropertyiesColumnNames;

        private DbfFile _file;
        /// <summary>
        /// Lets CloseFile run more than once; calls after the first do nothing.
        /// </summary>
        private bool _is_fileOpen;
        /// <summary>
        /// Maps a property column name to its column index; only names from
        /// s_PropertyiesColumnNames that appear before the first date column are added.
        /// </summary>
        private Hashtable _columns_table;

        /// <summary>
        /// Null when no HEIGHT column appears before the first date column, or when any height
        /// failed to load.
        /// </summary>
        public List<double> Heights { get; private set; }
        public bool HasHeights() { return Heights != null; }

        /// <summary>
        /// Null without a date column; otherwise it holds at least one date, because the scan
        /// starts at a column already known to match.
        /// </summary>
        public List<DateTime> Dates { get; private set; }
        public bool HasDates() { return Dates != null; }

        /// <summary>
        /// Returns today when the file has no date columns; otherwise the date of the first date
        /// column, which is the earliest when the columns are sorted.
        /// </summary>
        public DateTime GetBeginDate()
        {
            if (!HasDates())
            {
                return DateTime.Today;
            }

            return Dates.First();
        }

        public DateTime GetEndDate()
        {
            if (!HasDates())
            {
                return DateTime.Today;
            }

            return Dates.Last();
        }

        static DbfFileReader()
        {
            s_PropertyiesColumnNames = new HashSet<string>() { VelocityColumnName, VelocityVerticalColumnName, VelocityEastwardColumnName, AccelerationColumnName };
        }

        /// <summary>
        /// Index of the first column whose name matches the date pattern, or NON_EXIST_CODE when
        /// there is none.
        /// </summary>
        int _first_date_column_idx = NON_EXIST_CODE;

        public DbfFileReader(string file_name)
        {
            _file = new DbfFile(Encoding.GetEncoding(EncodingCodePage));
            _file.Open(file_name, FileMode.Open);
            _is_fileOpen = true;

            GetMetaData();
        }

        public void CloseFile()
        {
            if (_is_fileOpen)
            {
                _file.Close();
                _is_fileOpen = false;
            }
        }

        /// <summary>
        /// The scan stops at the first date-like column, so property or HEIGHT columns placed after
        /// it are never found. Hashtable.Add throws on a duplicate key, so two columns with the
        /// same property name make the constructor fail.
        /// </summary>
        private void GetMetaData()
        {
            _columns_table = new Hashtable();
            int columns_num = _file.Header.ColumnCount;
            DbfHeader header = _file.Header;
            for (int i = 0; i < columns_num; i++)
            {
                if(s_PropertyiesColumnNames.Contains(header[i].Name))
                {
                    _columns_table.Add(header[i].Name, i);
                }

                if(header[i].Name == HeightColumnName)
                {
                    LoadHeights(i);
                }

                if(Utility.IsTreAltamiraDateFormat(header[i].Name))
                {
                    _first_date_column_idx = i;
                    break;
                }
            }

            if(_first_date_column_idx != NON_EXIST_CODE)
            {
                LoadDates();
            }
        }

        /// <summary>
        /// All or nothing: one unreadable, null or non-numeric row discards the heights read so far
        /// and leaves Heights null.
        /// </summary>
        private void LoadHeights(int heights_column_idx)
        {
            Heights = new List<double>();
            uint rows_num = _file.Header.RecordCount;
            for(int i = 0; i < rows_num; i++)
            {
                if(!_file.ReadValue(i, heights_column_idx, out string data) || data == null)
                {
                    Console.WriteLine($"Failed loading data from row {i}");
                    Heights = null;
                    return;
                }

                // dBASE numbers always use a point, so they are parsed with the invariant culture.
                if (!double.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double height))
                {
                    Console.WriteLine($"Height data in row {i} is not a double value.");
                    Heights = null;
                    return;
                }

                Heights.Add(height);
            }
        }

        /// <summary>
        /// Columns after the first date column whose names do not match the date pattern are
        /// skipped, so Dates can hold fewer entries than there are columns in that range.
        /// </summary>
        private void LoadDates()
        {
            Dates = new List<DateTime>();
            DbfHeader header = _file.Header;
            for (int date_column_idx = _first_date_column_idx; date_column_idx < _file.Header.ColumnCount; date_column_idx++)
            {
                string column_name = header[date_column_idx].Name;
                if (Utility.IsTreAltamiraDateFormat(column_name))
                {
                    Dates.Add(Utility.ConvertTreAltamiraDateStringToDateTime(column_name));
                }
            }
        }

        /// <summary>
        /// Get the list of columns(excluding geometry and deformations) of the shapefile
        /// </summary>
        /// <returns></returns>
        public List<string> GetProperties()
        {
            // The order follows the Hashtable's key order, which is unspecified and not the column
            // order.
            List<string> ret = new List<string>();
            ret.AddRange(_columns_table.Keys.Cast<string>().ToList());

            return ret;
        }

        /// <summary>
        /// Get all deformation values of a given date.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public List<double> GetDeformationsByDate(DateTime date)
        {
            // The date is turned into the same D plus yyyyMMdd form as the column names before the
            // search, so only an exact match counts; a date between two columns gives null.
            int column_idx = BinarySearchDate(Utility.ConvertDatetimeToTreAltamiraDate(date));
            if (column_idx == NON_EXIST_CODE)
            {
                Console.WriteLine($"Cannot find deformation data of the given date.");
                return null;
            }
            return LoadRecordsByColumn(column_idx);
        }

        /// <summary>
        /// Find the index of the corresponding column containing the deformation data of the given date.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private int BinarySearchDate(string date)
        {
            int begin = _first_date_column_idx;
            int end = _file.Header.ColumnCount - 1;

            // With date columns at 10, 11 and 12 and a target equal to the name at 11, mid is
            // (10+12)/2 = 11 and the first comparison succeeds. A target above the name at 12
            // moves begin to 13, past end, and the loop ends.
            while (begin <= end)
            {
                int mid = (begin + end) / 2;
                // Names of the form D plus yyyyMMdd all have the same length and field order, so
                // their text order matches their date order.
                int comparison = string.Compare(date, _file.Header[mid].Name);

                if (comparison == 0)
                {
                    return mid;
                }
                else if (comparison > 0)
                {
                    begin = mid + 1;
                }
                else
                {
                    end = mid - 1;
                }
            }

            return NON_EXIST_CODE;
        }

        /// <summary>
        /// Get all values of the given property (e.g. VEL).
        /// </summary>
        /// <param name="property_name"></param>
        /// <returns></returns>
        public List<double> GetValuesByPropertyName(string property_name)
        {
            // The search starts at column 1, so column 0 is never matched.
            int column_idx = 1;
            int end_idx = _first_date_column_idx == NON_EXIST_CODE ? _file.Header.ColumnCount : _first_date_column_idx;
            for (; column_idx < end_idx; column_idx++)
            {
                if (_file.Header[column_idx].Name == property_name)
                {
                    break;
                }
            }
            // Without date columns, all columns are searched.
            if (column_idx == end_idx)
            {
                Console.WriteLine("Cannot find the target property.");
                return null;
            }

            return LoadRecordsByColumn(column_idx);
        }

        private List<double> LoadRecordsByColumn(int column_idx)
        {
            // Rejects indexes outside the header, including NON_EXIST_CODE.
            if (column_idx < 0 || column_idx >= _file.Header.ColumnCount)
            {
                Console.WriteLine("Column index out of boundary.");
                return null;
            }

            List<double> ret = new List<double>();
            uint rows_num = _file.Header.RecordCount;
            // All or nothing: a row that cannot be read or parsed makes the whole result null.
            // This includes a null value, which TryParse rejects.
            for (int i = 0; i < rows_num; i++)
            {
                if (!_file.ReadValue(i, column_idx, out string data))
                {
                    Console.WriteLine($"Failed loading data from row {i}");
                    return null;
                }

                if (!double.TryParse(data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
                {
                    Console.WriteLine($"Data in row {i} is not a double value.");
                    return null;
                }

                ret.Add(value);
            }

            return ret;
        }
    }
}
