/*
 * Imports sensor coordinates and timestamped readings from a spreadsheet workbook, read through
 * libxl, into InstrumentInfoDictionary. The first sheet must be named "Instruments" and gives each
 * sensor's North and East values, keyed by the text in column 1. Each later sheet whose name
 * matches a stored sensor supplies its readings, with the time in column 1 and the value in column
 * 2. ImportFile runs ReadAndStore either through the long-action handler or directly, then reports
 * success only if at least one sensor was stored. Every new reading widens that sensor's MinTime
 * and MaxTime and the importer's BeginDate and EndDate; warnings build up as lines in one string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using libxl;

namespace LORRAVIA {
    /// <summary>
    /// Holds one sensor's coordinates and its readings keyed by time; the importer stores two
    /// values per time, the first and the latest reading seen for it.
    /// </summary>
    public class SysdamDataInfo {
        #region Constructors
        public SysdamDataInfo(double east, double north, DateTime minTime, DateTime maxTime,
            IDictionary<DateTime, List<double>> timeDataDictionary
        ) {
            East = east;
            North = north;

            MinTime = minTime;
            MaxTime = maxTime;

            TimeDataDictionary = timeDataDictionary;

            // Starts false so the importer adds at most one invalid-entry warning for this sensor.
            InvalidDateDataEntriesWarned = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Property to read-only East coordinate of this sensor.
        /// Assuming that each sensor has at most one ECEF.
        /// </summary>
        public double East { get; }

        /// <summary>
        /// Property to read-only North coordinate of this sensor.
        /// Assuming that each sensor has at most one ECEF.
        /// </summary>
        public double North { get; }

        /// <summary>
        /// A sensor could have multiple readings in different time periods.
        /// </summary>
        public DateTime MinTime { get; set; }
        /// <summary>
        /// The importer starts MinTime at DateTime.MaxValue and MaxTime at DateTime.MinValue, so
        /// the first reading sets both; a sensor with no readings keeps this inverted pair.
        /// </summary>
        public DateTime MaxTime { get; set; }

        public IDictionary<DateTime, List<double>> TimeDataDictionary { get; }

        public bool InvalidDateDataEntriesWarned { get; set; }
        #endregion
    }

    public class SysdamDataImporter {
        #region Constructors
        /// <summary>
        /// A null handler makes ImportFile run the import on the calling thread.
        /// </summary>
        public SysdamDataImporter(string fileName, ILongActionHandler handler) {
            _fileName = fileName;
            _handler = handler;
        }
        #endregion

        #region Methods
        /// <returns>Return true if the sensor information in the selected file is successfully imported</returns>
        public bool ImportFile(out string warning, out bool hasDuplicate) {
            // The out parameters are set before the try so the catch path can return false with an
            // empty warning.
            warning = "";
            hasDuplicate = false;
            try {
                XmlBook book = new XmlBook();
                book.setKey("LICENSE_NAME_PLACEHOLDER", "LICENSE_KEY_PLACEHOLDER");
                if (_handler != null) {
                    // C# lambdas cannot capture out parameters, so results pass through these
                    // locals and are copied back once DoLongAction returns.
                    string tmpWarning = "";
                    bool tmpHasDup = false;
                    _handler.SetupLongAction("Importing Sysdam file...", true, true);
                    _handler.DoLongAction((sender, args) => {
                        ReadAndStore(book, out tmpWarning, out tmpHasDup);
                    });
                    warning = tmpWarning;
                    hasDuplicate = tmpHasDup;
                }
                else {
                    ReadAndStore(book, out warning, out hasDuplicate);
                }
                // Success depends only on stored coordinates, so a file with sensors but no data
                // sheets still returns true. On failure, this message replaces any warnings
                // gathered so far.
                if (InstrumentInfoDictionary.Any())
                    return true;
                else {
                    warning = $"The selected file {_fileName} does not contain any information.\n";
                    return false;
                }
            }
            catch (libxl.Exception exception) {
                // Only libxl exceptions are caught here; any other exception reaches the caller.
                MessageBox.Show($"Error importing Sysdam file {_fileName}." + exception.Message);
                return false;
            }
        }

        private void ReadAndStore(XmlBook book, out string warning, out bool hasDuplicate) {
            warning = "";
            hasDuplicate = false;
            book.load(_fileName);
            Sheet sysdamDataSheet = book.getSheet(0);
            // A wrong first sheet name returns with no warning and an empty dictionary, which
            // ImportFile then reports as a file without information.
            if (sysdamDataSheet.name != "Instruments") {
                return;
            }
            int northIndex = -1;
            int eastIndex = -1;
            // Header names in row 0 must match "North" or "East" exactly; if a name repeats, the
            // last matching column wins.
            for (int columnIndex = 0; columnIndex < sysdamDataSheet.lastCol(); columnIndex++) {
                string dataColumnName = sysdamDataSheet.readStr(0, columnIndex);
                if (dataColumnName == "North")
                    northIndex = columnIndex;
                else if (dataColumnName == "East") {
                    eastIndex = columnIndex;
                }
            }
            // Both coordinate columns are required, or no sensor is read at all.
            if (northIndex == -1 || eastIndex == -1) {
                return;
            }
            // Read sensor coordinates
            for (int rowIndex = 1; rowIndex < sysdamDataSheet.lastRow(); rowIndex++) {
                // The sensor name must equal the name of its data sheet for readings to be
                // attached later.
                string sheetName = sysdamDataSheet.readStr(rowIndex, 1);
                // if any of North and East cell contents are invalid, skip this sensor
                if (!TryReadNumber(sysdamDataSheet, rowIndex, northIndex, out double northValue) ||
                    !TryReadNumber(sysdamDataSheet, rowIndex, eastIndex, out double eastValue)) {
                    warning += $"{sheetName} sensor is skipped due to invalid North/East value.\n";
                    // Remembered so the data-sheet loop does not warn a second time about this
                    // sensor.
                    _invalidNorthEastSensors.Add(sheetName);
                }
                else {
                    // The stored values are the numbers read above, from either a numeric cell
                    // or a text cell.
                    double east = eastValue;
                    double north = northValue;
                    // A repeated sensor name makes Add throw ArgumentException, which the libxl
                    // catch in ImportFile does not handle.
                    InstrumentInfoDictionary.Add(
                        sheetName,
                        new SysdamDataInfo(
                            east,
                            north,
                            DateTime.MaxValue,
                            DateTime.MinValue,
                            new Dictionary<DateTime, List<double>>()
                        )
                    );
                }
            }

            // Read time and data from each worksheet
            for (int sheetIndex = 1; sheetIndex < book.sheetCount(); sheetIndex++) {
                // Sheet 0 is the instrument sheet, so data sheets start at index 1.
                Sheet dataSheet = book.getSheet(sheetIndex);
                string sheetName = dataSheet.name;

                if (!InstrumentInfoDictionary.ContainsKey(sheetName)) {
                    if (!_invalidNorthEastSensors.Contains(sheetName))
                        warning += $"{sheetName} sensor is skipped because it is not found in the instrument sheet.\n";
                    continue;
                }

                // The first row is never a data row, and there should not an instrument without any data
                for (int rowIndex = 1; rowIndex < dataSheet.lastRow(); rowIndex++) {
                    // Times must match the pattern exactly: two-digit day before two-digit month,
                    // four-digit year and 24-hour time; any other text skips the row.
                    if (!DateTime.TryParseExact(
                            dataSheet.readStr(rowIndex, 1),
                            "dd/MM/yyyy HH:mm:ss",
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out DateTime timeData
                        )) {
                        // One flag covers both bad times and bad values, so each sensor adds this
                        // warning at most once.
                        if (!InstrumentInfoDictionary[sheetName].InvalidDateDataEntriesWarned) {
                            warning +=
                                $"Certain entries in {sheetName} sensor are skipped because either the date or data is invalid.\n";
                            InstrumentInfoDictionary[sheetName].InvalidDateDataEntriesWarned = true;
                        }

                        continue;
                    }

                    if (!TryReadNumber(dataSheet, rowIndex, 2, out double data)) {
                        if (!InstrumentInfoDictionary[sheetName].InvalidDateDataEntriesWarned) {
                            warning +=
                                $"Certain entries in {sheetName} sensor are skipped because either the date or data is invalid.\n";
                            InstrumentInfoDictionary[sheetName].InvalidDateDataEntriesWarned = true;
                        }

                        continue;
                    }

                    // A repeated time keeps the first value and overwrites the second: readings
                    // 1.5, 2.0 and 2.5 at one time leave [1.5, 2.5]. The time range is already
                    // covered, so min and max need no update.
                    if (InstrumentInfoDictionary[sheetName].TimeDataDictionary.ContainsKey(timeData)) {
                        InstrumentInfoDictionary[sheetName].TimeDataDictionary[timeData][1] = data;
                        hasDuplicate = true;
                    }
                    else {
                        // A new time stores the value twice so both slots are filled until a
                        // duplicate replaces the second.
                        var valueList = new List<double>(2) { data, data };
                        InstrumentInfoDictionary[sheetName].TimeDataDictionary.Add(
                            timeData,
                            valueList
                        );
                        // Update min and max time for the inner dictionary
                        DateTime existingMinTime = InstrumentInfoDictionary[dataSheet.name].MinTime;
                        DateTime existingMaxTime = InstrumentInfoDictionary[dataSheet.name].MaxTime;
                        InstrumentInfoDictionary[dataSheet.name].MinTime =
                            timeData < existingMinTime ? timeData : existingMinTime;
                        InstrumentInfoDictionary[dataSheet.name].MaxTime =
                            timeData > existingMaxTime ? timeData : existingMaxTime;
                        // Also update min and max time for the outer dictionary
                        BeginDate = timeData < BeginDate ? timeData : BeginDate;
                        EndDate = timeData > EndDate ? timeData : EndDate;
                    }
                }
            }
        }
        /// <summary>
        /// Numeric cells are read directly; text cells are parsed with double.TryParse under the
        /// current culture. Any other cell type, such as blank, returns false with value 0.
        /// </summary>
        private static bool TryReadNumber(Sheet sheet, int row, int col, out double value) {
            CellType type = sheet.cellType(row, col);
            if (type == CellType.CELLTYPE_NUMBER) {
                value = sheet.readNum(row, col);
                return true;
            }
            value = 0;
            return type == CellType.CELLTYPE_STRING && double.TryParse(sheet.readStr(row, col), out value);
        }
        #endregion

        #region Fields
        private readonly string _fileName;
        /// <summary>
        /// Names of sensors rejected for bad coordinates, used to silence the missing-sensor
        /// warning for their data sheets.
        /// </summary>
        private readonly HashSet<string> _invalidNorthEastSensors = new HashSet<string>();
        private readonly ILongActionHandler _handler;
        #endregion

        #region Properties
        public Dictionary<string, SysdamDataInfo> InstrumentInfoDictionary { get; } =
            new Dictionary<string, SysdamDataInfo>();

        /// <summary>
        /// Stays DateTime.MaxValue, with EndDate at DateTime.MinValue, when no reading was stored.
        /// </summary>
        public DateTime BeginDate { get; private set; } = DateTime.MaxValue;

        public DateTime EndDate { get; private set; } = DateTime.MinValue;
        #endregion
    }
}
