/*
 * Imports timestamped points (Point4D) from monitoring data files that the user picks, for a
 * source type fixed at construction. ImportDataPoints opens a per-type file dialog that records
 * the chosen path or paths and fills title, map type and start/end dates from the file name or
 * from defaults. It then calls LoadFileIntoBuffer or LoadFilesIntoBuffer, which replace
 * _importedPoints with a new list and pass it to read_file. read_file chooses delimiter, first
 * data row and either the sensor-data wizard or the generic CSV dialog, and appends each confirmed
 * file's points. The browse and load steps share filename, filenames, the metadata fields and
 * FileSelected; ClearImportData resets them between imports.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using Alphaleonis.Win32.Filesystem;
using System.Windows;
using Dallatix;
using LORRAVIA.GenericViewModel;
using DevExpress.Xpf.Docking;
using System.CodeDom.Compiler;
using DevExpress.Xpf.Grid;

using System.Windows.Controls;
using System.ComponentModel.Design;
using System.Security.Cryptography;

using System.Windows.Documents;
using LORRAVIA;
using LORRAVIA.CSVControls;

namespace LORRAVIA
{
    /// <summary>
    /// The public properties only expose fields that the browse methods fill, so their values
    /// reflect the most recent dialog rather than anything read from file contents.
    /// </summary>
    public class DatapointImporter
    {
        /// <summary>
        /// Point cloud data import state variables.
        /// </summary>
        public enum PointCloudDataFileType
        {
            /// <summary>
            /// Of the values ImportDataPoints handles, Generic is the only one for which read_file
            /// leaves sgiPointCloud false and so uses the CSV column dialog instead of the
            /// sensor-data wizard.
            /// </summary>
            Generic,
            IDS,
            Seismic,
            Groundprobe,
            TreAltamira,
            _3vGeomatics,
            Reutech,
            Milarex,
            Sysdam,
            Canary,
            Intelltech,
            SkyGeo,
            Geosinergia,
            QuikSlope
        }
        /// <summary>
        /// Exposed read-only through ValuesUnit; nothing in this class assigns it.
        /// </summary>
        protected string _valuesUnit;
        public string ValuesUnit { get { return _valuesUnit; } }
        public event PropertyChangedEventHandler PropertyChanged;
        private string[] extensions;
        /// <summary>
        /// Holds the paths from the multi-select dialogs (Groundprobe, Generic); read_file also
        /// overwrites it with a one-element array holding filename when it reads a single file.
        /// </summary>
        private string[] filenames;
        public string[] Filenames { get { return filenames; } }
        public string Filename { get { return filename; } }  
        public string Extension { get { return extension; } }
        public string[] Extensions { get { return extensions; } }
        /// <summary>
        /// Every browse method sets this to true after a confirmed dialog, and none of them sets it
        /// back to false. Only ClearImportData resets it, so cancelling a dialog leaves the flag
        /// from an earlier selection.
        /// </summary>
        public bool FileSelected { get; set; }

        // reading metadata from file, or setting default values if file unselected
        protected string _fileTitle;
        public string FileTitle { get { return _fileTitle; } }

        /// <summary>
        /// For IDS and Seismic this comes from file-name section 1, for Groundprobe from the
        /// leading name sections, and otherwise from the file name without its extension.
        /// </summary>
        protected string _mapType;
        public string MapType { get { return _mapType; } }

        /// <summary>
        /// Nullable because the Groundprobe browse clears both dates to null while it looks for the
        /// first file name with a parsable date pair.
        /// </summary>
        protected DateTime? _startDate;
        public DateTime? StartDate { get { return _startDate; } }

        protected DateTime? _endDate;
        public DateTime? EndDate { get { return _endDate; } }

        /// <summary>
        /// Used for the short length label in the standard column names and passed to the wizard
        /// and to point collection, so the imported coordinates are read in these units.
        /// </summary>
        protected Units _geometryUnits;
        protected PointCloudDataFileType _fileType;

        /// <summary>
        /// Null until a load runs; each load replaces it with a new list, and ImportDataPoints
        /// returns this reference directly.
        /// </summary>
        protected List<Point4D> _importedPoints;
        public string SelectedDataType { get; protected set; }

        
        /// <summary>
        /// These three configure the dialog built by MakeOpenFileDialog; no code in this class
        /// assigns them.
        /// </summary>
        protected string _default_extension;
        protected string _filter;
        protected bool _multi_selectable;

        // Checks if a sensor has values for time and reading values
        public bool ContainsDataValues { get; set; }
        /// <summary>
        /// Starts true in the constructor, and read_file sets it to false only when it is given a
        /// null buffer.
        /// </summary>
        public bool ImportSuccess { get; set; }
        public DatapointImporter(Units units, PointCloudDataFileType type)
        {
            _geometryUnits = units;
            _fileType = type;
            // Seeds title, map type and today's dates so the metadata properties have values even
            // before any file is chosen.
            useDefaultMetadataValues();
            ImportSuccess = true;
        }

        /// <summary>
        /// Main function used to import sensor data from selected file.
        /// </summary>
        /// <returns></returns>        
        public virtual List<Point4D> ImportDataPoints()
        {
            // Only Generic, IDS, Seismic, Groundprobe, Milarex and QuikSlope are handled; for any
            // other type no dialog opens and the current _importedPoints, possibly null, is
            // returned.
            switch (_fileType)
            {
                case PointCloudDataFileType.IDS:
                    OnBrowseIDS();
                    // The null arguments only fill the DoWorkEventHandler-shaped signature; the
                    // loader does not read them.
                    if (FileSelected) LoadFileIntoBuffer(null, null); //Send a file through to read
                    break;
                case PointCloudDataFileType.Seismic:
                    OnBrowseSeismic();
                    if (FileSelected) LoadFileIntoBuffer(null, null);
                    break;
                case PointCloudDataFileType.Groundprobe:
                    OnBrowseGroundprobe();
                    // Groundprobe and Generic allow several files, so they use the loader that
                    // walks filenames instead of filename.
                    if (FileSelected) LoadFilesIntoBuffer(null, null);
                    break;
                case PointCloudDataFileType.Milarex:
                    OnBrowseMilarex();
                    if (FileSelected) LoadFileIntoBuffer(null, null);
                    break;
                case PointCloudDataFileType.QuikSlope:
                    OnBrowseQuikSlope();
                    if (FileSelected) LoadFileIntoBuffer(null, null);
                    break;
                case PointCloudDataFileType.Generic:
                    OnBrowseGenericFile();
                    if (FileSelected) LoadFilesIntoBuffer(null, null);
                    break;
            }
            return _importedPoints;
        }

        /// <summary>
        /// Resets variables used to import sensor data.
        /// </summary>
        public void ClearImportData()
        {
            _importedPoints = null;
            FileSelected = false;
            filename = "";
            filenames = null;
        }

        /// <summary>
        /// Maps a lower-cased month abbreviation to 1–12 and returns 0 for anything it does not
        /// list. For example, "Mar" gives 3. Only "sept" gives 9, so "sep" yields 0. A 0 month
        /// makes the DateTime constructor in the browse parsers throw, which sends them to their
        /// default metadata.
        /// </summary>
        private int MonthConverter(string month)
        {
            int monthInt = 0;
            switch (month.ToLower())
            {
                case "jan":
                    monthInt = 1;
                    break;
                case "feb":
                    monthInt = 2;
                    break;
                case "mar":
                    monthInt = 3;
                    break;
                case "apr":
                    monthInt = 4;
                    break;
                case "may":
                    monthInt = 5;
                    break;
                case "jun":
                    monthInt = 6;
                    break;
                case "jul":
                    monthInt = 7;
                    break;
                case "aug":
                    monthInt = 8;
                    break;
                case "sept":
                    monthInt = 9;
                    break;
                case "oct":
                    monthInt = 10;
                    break;
                case "nov":
                    monthInt = 11;
                    break;
                case "dec":
                    monthInt = 12;
                    break;
                default:
                    monthInt = 0;
                    break;
            }

            return monthInt;
        }

        /// <summary>
        /// Resets title and map type as well as the dates; SetDefaultDates only touches the two
        /// dates.
        /// </summary>
        private void useDefaultMetadataValues()
        {
            _fileTitle = "Point Cloud Data";
            _mapType = "Values";
            _startDate = DateTime.Today;
            _endDate = DateTime.Today;
        }

        /// <summary>
        /// Sets start and end date to the current date.
        /// Used when no dates were detected from file header or filename.
        /// </summary>
        protected void SetDefaultDates()
        {
            _startDate = DateTime.Today;
            _endDate = DateTime.Today;
        }       
        /// <summary>
        /// Path chosen by the single-file dialogs; LoadFileIntoBuffer, read_file and
        /// VerifySelectedFile read it.
        /// </summary>
        protected string filename = "";
        /// <summary>
        /// Only OnBrowseSeismic assigns this, so for other types Extension keeps its last value or
        /// the empty default.
        /// </summary>
        private string extension = "";

        /// <summary>
        /// Spawns a file open dialog to select a DTM Points file.
        /// Sets selected filename if one is selected.
        /// </summary>
        private void OnBrowseIDS()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "DTM Points (*.csv4d;)|*.csv4d;"; // Filter files by extension
            dlg.Multiselect = false;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // A cancelled dialog returns before any field changes, leaving filename and the
            // metadata from earlier.
            if (result != true)
            {
                return;
            }

            filename = dlg.FileName;

            // rudimentary CSV file name parsing to get out the file metadata
            // first assume it's cloud data
            const int CLOUD_NUMFIELDS = 12;
            // The name without its extension is split on underscores, and fields are then taken by
            // fixed position.
            string[] filenameSections = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName).Split('_');
            bool noMetadata = false;

            // At least 12 sections are required. Sections 2 and 7 are never read, and any sections
            // after 11 are ignored.
            if (filenameSections != null && filenameSections.Length >= CLOUD_NUMFIELDS)
            {
                try
                {
                    _fileTitle = filenameSections[0];
                    _mapType = filenameSections[1];

                    // Two-digit years are taken as 2000-based. For example, sections "21", "mar",
                    // "05-14", "30" give a start of 2021-03-05 14:30:00 with seconds fixed at 0.
                    int startYear = Int32.Parse(filenameSections[3]) + 2000;
                    int startMonth = MonthConverter(filenameSections[4]);
                    // Section 5 must be "day-hour"; a missing '-' makes startTimes[1] throw, which
                    // is caught below.
                    string[] startTimes = filenameSections[5].Split('-');
                    int startDay = Int32.Parse(startTimes[0]);
                    int startHour = Int32.Parse(startTimes[1]);
                    int startMinute = Int32.Parse(filenameSections[6]);
                    _startDate = new DateTime(startYear, startMonth, startDay, startHour, startMinute, 0);

                    int endYear = Int32.Parse(filenameSections[8]) + 2000;
                    int endMonth = MonthConverter(filenameSections[9]);
                    string[] endTimes = filenameSections[10].Split('-');
                    int endDay = Int32.Parse(endTimes[0]);
                    int endHour = Int32.Parse(endTimes[1]);
                    int endMinute = Int32.Parse(filenameSections[11]);
                    _endDate = new DateTime(endYear, endMonth, endDay, endHour, endMinute, 0);
                }
                catch (Exception)
                {
                    // Any parse failure, out-of-range date or zero month lands here, even after
                    // title and map type were already overwritten; the block below replaces them
                    // all.
                    noMetadata = true;
                }
            }
            else
            {
                noMetadata = true;
            }

            // The fallback overwrites title, map type and both dates together, so partly parsed
            // values never survive.
            if (noMetadata)
            {
                _fileTitle = "IDS Data";
                _mapType = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
                _startDate = DateTime.Today;
                _endDate = DateTime.Today;
            }

            FileSelected = true;
        }

        /// <summary>
        /// Spawns a file open dialog to select a Seismic Data Points file.
        /// Sets selected filename if one is selected.
        /// </summary>
        private void OnBrowseSeismic()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "Data Points (*.csv;*.pts;*.dat;)|*.csv;*.pts;*.dat;"; // Filter files by extension
            dlg.Multiselect = false;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }

            filename = dlg.FileName;
            // The Alphaleonis path helper returns the extension with its leading dot, for example
            // ".pts".
            extension = Alphaleonis.Win32.Filesystem.Path.GetExtension(dlg.FileName);


            // Uses the same twelve-section file-name layout and fallbacks as OnBrowseIDS; only the
            // fallback title differs.
            const int CLOUD_NUMFIELDS = 12;
            string[] filenameSections = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName).Split('_');
            bool noMetadata = false;

            if (filenameSections != null && filenameSections.Length >= CLOUD_NUMFIELDS)
            {
                try
                {
                    _fileTitle = filenameSections[0];
                    _mapType = filenameSections[1];

                    int startYear = Int32.Parse(filenameSections[3]) + 2000;
                    int startMonth = MonthConverter(filenameSections[4]);
                    string[] startTimes = filenameSections[5].Split('-');
                    int startDay = Int32.Parse(startTimes[0]);
                    int startHour = Int32.Parse(startTimes[1]);
                    int startMinute = Int32.Parse(filenameSections[6]);
                    _startDate = new DateTime(startYear, startMonth, startDay, startHour, startMinute, 0);

                    int endYear = Int32.Parse(filenameSections[8]) + 2000;
                    int endMonth = MonthConverter(filenameSections[9]);
                    string[] endTimes = filenameSections[10].Split('-');
                    int endDay = Int32.Parse(endTimes[0]);
                    int endHour = Int32.Parse(endTimes[1]);
                    int endMinute = Int32.Parse(filenameSections[11]);
                    _endDate = new DateTime(endYear, endMonth, endDay, endHour, endMinute, 0);
                }
                catch (Exception)
                {
                    noMetadata = true;
                }
            }
            else
            {
                noMetadata = true;
            }

            if (noMetadata)
            {
                _fileTitle = "Seismic Data";
                _mapType = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
                _startDate = DateTime.Today;
                _endDate = DateTime.Today;
            }

            FileSelected = true;
        }

        /// <summary>
        /// Spawns a file open dialog to select a Groundprobe Data Points file(s).
        /// Sets selected filename(s) if a file is selected.
        /// </summary>
        private void OnBrowseGroundprobe()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = "GroundProbe File (*.dat;*.csv)|*.dat;*.csv"; // Filter files by extension

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }

            filenames = dlg.FileNames;

            char[] delims = { '_' };

            // Map type and dates are cleared to null so the loop below can tell which ones a file
            // name has supplied yet.
            _fileTitle = "Groundprobe Data";
            _mapType = null;
            _startDate = null;
            _endDate = null;

            foreach (string filePath in filenames)
            {
                // This local shadows the filename field, so the single-file path is not changed by
                // a Groundprobe browse.
                string filename = System.IO.Path.GetFileNameWithoutExtension(filePath);

                string mapType = null;
                    DateTime? startDate = null;
                    DateTime? endDate = null;

                    // Empty entries are dropped, so doubled underscores do not shift the positions
                    // counted from the end.
                    string[] sections = filename.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                    if (sections != null)
                    {
                        // The last four sections are read as start date (yyyyMMdd), start time
                        // (HHmmss), end date and end time. For example,
                        // "Pit_A_20230115_083000_20230116_090000" gives 2023-01-15 08:30:00 to
                        // 2023-01-16 09:00:00.
                        if (sections.Length >= 4)
                        {
                            //date and time fields
                            try
                            {
                            // Substring throws on a section shorter than the fixed width, and
                            // Convert.ToInt32 throws on non-digits; both reach the catch below.
                            int year = Convert.ToInt32(sections[(sections.Length - 4)].Substring(0, 4));
                            int month = Convert.ToInt32(sections[(sections.Length - 4)].Substring(4, 2));
                            int day = Convert.ToInt32(sections[(sections.Length - 4)].Substring(6, 2));

                            int hour = Convert.ToInt32(sections[(sections.Length - 3)].Substring(0, 2));
                            int minutes = Convert.ToInt32(sections[(sections.Length - 3)].Substring(2, 2));
                            int seconds = Convert.ToInt32(sections[(sections.Length - 3)].Substring(4, 2));

                            startDate = new DateTime(year, month, day, hour, minutes, seconds);

                            year = Convert.ToInt32(sections[(sections.Length - 2)].Substring(0, 4));
                            month = Convert.ToInt32(sections[(sections.Length - 2)].Substring(4, 2));
                            day = Convert.ToInt32(sections[(sections.Length - 2)].Substring(6, 2));

                            hour = Convert.ToInt32(sections[(sections.Length - 1)].Substring(0, 2));
                            minutes = Convert.ToInt32(sections[(sections.Length - 1)].Substring(2, 2));
                            seconds = Convert.ToInt32(sections[(sections.Length - 1)].Substring(4, 2));

                            endDate = new DateTime(year, month, day, hour, minutes, seconds);
                        }
                        catch
                        {
                            startDate = null;
                            endDate = null;
                        }
                        // Only the assignment is conditional. With more than four sections, the
                        // map type joins every section before the last four, so the example above
                        // gives "Pit_A". With exactly four, mapType stays null.
                        if (4 < sections.Length)
                            mapType = sections[0];
                            for (int i = 1; i < (sections.Length - 4); i++)
                            {
                                mapType += "_" + sections[i];
                            }
                        }
                        else if (4 >= sections.Length)
                        {
                            // Names with fewer than four sections carry no timestamps, so the
                            // whole name becomes the map type.
                            mapType = filename;
                        }
                    }

                    // The first file that produces a map type sets it, and later files never
                    // replace it.
                    if (_mapType == null)
                    {
                        _mapType = mapType;
                    }

                    // The first file that yields a start date supplies both dates. A file whose
                    // dates failed to parse contributes nulls here, so a later file can still fill
                    // them.
                    if (!_startDate.HasValue)
                    {
                        _startDate = startDate;
                        _endDate = endDate;
                    }
                    else if (startDate.HasValue && endDate.HasValue)
                    {
                        TimeSpan ts;
                        ts = _startDate.Value.Subtract(startDate.Value);
                        ts = ts.Duration();
                        ts = _endDate.Value.Subtract(endDate.Value);
                        ts = ts.Duration();
                    }
                }

                // When no file gave a map type, "Data" is used.
                if (_mapType == null)
                {
                    _mapType = "Data";
                }
                // Unlike the other browse methods, the fallback here uses DateTime.Now, which
                // includes the current time of day.
                if (_startDate == null || _endDate == null)
                {
                    _startDate = DateTime.Now;
                    _endDate = DateTime.Now;
                }

                FileSelected = true;
            }

        /// <summary>
        /// Spawns a file open dialog to select a Milarex Data Points file.
        /// Sets selected filename if a file is selected.
        /// </summary>
        private void OnBrowseMilarex()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".csv"; // Default file extension
            dlg.Filter = "Milarex Data (*.csv;*.txt)|*.csv;*.txt"; // Filter files by extension
            dlg.Multiselect = false;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }


            filename = dlg.FileName;


            _fileTitle = "Milarex Data";
            // Milarex and QuikSlope names are not parsed; the file name becomes the map type and
            // both dates are today.
            _mapType = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
            _startDate = DateTime.Today;
            _endDate = DateTime.Today;
            FileSelected = true;
        }


        private void OnBrowseQuikSlope()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".csv"; // Default file extension
            dlg.Filter = "QuikSlope Data (*.csv;)|*.csv;"; // Filter files by extension
            dlg.Multiselect = false;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }


            filename = dlg.FileName;


            _fileTitle = "QuikSlope Data";
            _mapType = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
            _startDate = DateTime.Today;
            _endDate = DateTime.Today;
            FileSelected = true;
        }

        /// <summary>
        /// Spawns a file open dialog to select a Generic Points file.
        /// Sets selected filename if a file is selected.
        /// </summary>
        private void OnBrowseGenericFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = "Points (*.txt;*.csv,*.dxf;*.xyz;*.asc*.dat*.csv4d)|*.txt;*.csv;*.dxf;*.xyz;*.asc;*.dat;*.csv4d|All files (*.*)|*.*"; // Filter files by extension

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                filenames = dlg.FileNames;
                // Generic imports always get the default title, map type and today's dates,
                // whatever the selected files are called.
                useDefaultMetadataValues();
                FileSelected = true;
            }
        }

        /// <summary>
        /// Loads the seismic data file selected, and parses it.
        /// *Should already be done in importDataPoints().*
        /// </summary>
        protected virtual void LoadFileIntoBuffer(object sender, DoWorkEventArgs e)
        {
            // A new empty list is created before the checks, so a missing or empty path leaves
            // ImportDataPoints returning an empty list rather than null or old points.
            _importedPoints = new List<Point4D>();

            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            if (!File.Exists(filename))
            {
                return;
            }

            // The capacity only pre-sizes the list; the list still grows if a file has more
            // points.
            _importedPoints.Capacity = 100000;
            read_file(false, _importedPoints);
        }

        /// <summary>
        /// Loads the Groundprobe data file selected, and parses it.
        /// *Should already be done in importDataPoints().*
        /// </summary>
        private void LoadFilesIntoBuffer(object sender, DoWorkEventArgs e)
        {
            _importedPoints = new List<Point4D>();

            if (filenames == null)
                return;

            // One empty or missing path ends the whole load with an empty list, even if the other
            // files exist.
            foreach (string fn in filenames)
            {
                if (string.IsNullOrEmpty(fn))
                {
                    return;
                }
                if (!File.Exists(fn))
                {
                    return;
                }
            }

            _importedPoints.Capacity = 1000000;
            read_file(true, _importedPoints);

            return;
        }

        /// <summary>
        /// The base returns false, so this class does not allow empty rows; it is virtual so the
        /// behaviour can be overridden.
        /// </summary>
        public virtual bool GetAllowEmptyRows()
        {
            return false;
        }

        /// <summary>
        /// Reads the sensor data file selected based on if it is a seismic or groundprobe format.
        /// </summary>
        private bool read_file(bool multiselect, List<Point4D> buffer)
        {
            bool result = false;

            // This is the only place ImportSuccess is cleared. The loaders always pass a new list,
            // so through ImportDataPoints this branch is not reached.
            if (buffer == null)
            {
                ImportSuccess = false;
                return result;
            }

            // These defaults (comma-separated, one column, data from row 1) stay in effect for
            // Generic and for the types without a case below.
            bool sgiPointCloud = false;
            CSVParserControlVM.DelimiterTypes delimiter = CSVParserControlVM.DelimiterTypes.Comma;
            int numColumns = 1;
            int startRowIdx = 1;

            switch (_fileType)
            {
                case PointCloudDataFileType.Seismic:                
                    sgiPointCloud = true;
                    break;
                case PointCloudDataFileType.Groundprobe:
                    // Groundprobe data is treated as the .csv layout only when every selected file
                    // has a .csv extension, compared case-insensitively. In that case reading
                    // starts at row 2; .dat files keep row 1.
                    bool water_file = false;

                    if (multiselect)
                    {
                        water_file = filenames.All(fn => ".csv" == Alphaleonis.Win32.Filesystem.Path.GetExtension(fn).ToLower());
                    }
                    else
                    {
                        water_file = ".csv" == Alphaleonis.Win32.Filesystem.Path.GetExtension(filename).ToLower();
                    }
                    if (water_file)
                    {
                        numColumns = 2;
                        startRowIdx = 2;
                    }
                    sgiPointCloud = true;
                    break;
                case PointCloudDataFileType.Milarex:
                case PointCloudDataFileType.QuikSlope:
                    sgiPointCloud = true;

                    startRowIdx = 2;
                    break;
                case PointCloudDataFileType.IDS:
                    // IDS files are tab-delimited, and their data starts at row 2.
                    delimiter = CSVParserControlVM.DelimiterTypes.Tab;
                    sgiPointCloud = true;
                    numColumns = 2;
                    startRowIdx = 2;
                    break;
                // These types keep the generic defaults, so they would go through the CSV dialog
                // path.
                case PointCloudDataFileType.TreAltamira:
                    break;
                case PointCloudDataFileType._3vGeomatics:
                    break;
                case PointCloudDataFileType.Reutech:
                    break;
            }
            // The standard column names depend on whether the source is a sensor point cloud and
            // include the short length-unit label.
            var columnNames = CSVImporterConstructor.GetStandardColumnNames(sgiPointCloud, _geometryUnits.length(Units.LabelLength.SHORT));

            // A single-file read is routed through the same loop by replacing filenames with just
            // this path.
            if (!multiselect)
            {
                filenames = new string[] { filename };
            }
            foreach (string fn in filenames) {
            if (sgiPointCloud)
            {
                    
                // Each file gets its own wizard dialog, so a multi-file Groundprobe import asks
                // the user once per file.
                ImportSensorDataViewModel vm = new ImportSensorDataViewModel(fn, startRowIdx, delimiter, _geometryUnits, _fileType);
                ImportSensorDataWizard window = new ImportSensorDataWizard(vm);
                window.ShowDialog();
                    // Only files confirmed in the wizard add points. A cancelled file is skipped,
                    // and the loop moves on to the next one.
                    if (window.ModelessResult)
                    {
                        buffer.AddRange(vm.GetResultingPoints());
                        result = true;
                    }
                }
                else
                {

                    // For the generic path the user maps columns in a dialog; the DoubleOnlyRule
                    // requires numeric values in the mapped columns.
                    CSVImporterConstructor csvData = new CSVImporterConstructor(fn, numColumns, columnNames);
                    csvData.setStartRow(startRowIdx);
                    csvData.setDelimiter(delimiter);
                    csvData.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
                    RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(csvData, true);

                    List<Point4D> points;
                    // Points are appended only if the dialog was confirmed and collection from the
                    // file succeeds; otherwise that file adds nothing.
                    if (csvData.DialogResult && ImportSensorDataViewModel.CollectSensorDataPoints(fn, false, csvData, _geometryUnits, out points, false))
                    {
                        buffer.AddRange(points);
                        result = true;
                    }
                }
            }

            // True when at least one file added points; LoadFileIntoBuffer and LoadFilesIntoBuffer
            // discard this value.
            return result;
        }

        /// <summary>
        /// Unlike the type-specific browse methods, this sets only the path, the map type and
        /// FileSelected, and leaves title, dates and extension unchanged.
        /// </summary>
        protected void OnBrowseFile()
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = MakeOpenFileDialog();


            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }

            // Open document 
            FileSelected = true;
            filename = dlg.FileName;
            _mapType = System.IO.Path.GetFileNameWithoutExtension(filename);

        }

        public string ErrorMsg { get; protected set; }
        /// <summary>
        /// Builds the dialog from _default_extension, _filter and _multi_selectable;
        /// MakeOpenFileDialog only configures it and does not show it.
        /// </summary>
        protected OpenFileDialog MakeOpenFileDialog()
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = _default_extension;
            dlg.Filter = _filter;
            dlg.Multiselect = _multi_selectable;

            return dlg;
        }

        /// <summary>
        /// Returns false and sets ErrorMsg when filename is empty or does not exist on disk; the
        /// message text is fixed whatever the extension.
        /// </summary>
        protected bool VerifySelectedFile()
        {

            if (string.IsNullOrEmpty(filename))
            {
                ErrorMsg = "File name is empty.";
                return false;
            }

            if (!File.Exists(filename))
            {
                ErrorMsg = "Cannot find the .shp file.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty virtual hook; nothing in this class calls it.
        /// </summary>
        protected virtual void PostProcessReadFile(ImportPointCloudDataTextFileWindow window)
        {
        }
    }
}
