/*
 * Fills and checks the editable grid of a discrete strength function, with one
 * DiscreteFunctionPoints per row. Call UpdateFunctionParameters before a CSV import: its
 * dimension, plane, function-type and modulus flags decide which columns the import dialog asks
 * for and how each parsed row maps back to point fields. .fn6 files skip the dialog. readFile
 * recognises a 2D or a 3D header and fills the shared points collection line by line. The 2D
 * reader also overwrites the function type with the one named in the file. The static
 * CheckFunctionValidity is run on a finished point list to check ranges and duplicate points, then
 * defers to the base class check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using LORRAVIA.UserInterface;
using LORRAVIA.CSVControls;

namespace LORRAVIA
{
    /// <summary>
    /// The column titles built in LoadPointsFromFile are also the keys used to look up each column
    /// index in the import dialog, so their text and order must stay the same in both places.
    /// </summary>
    public class DiscreteFunctionDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<DiscreteFunctionPoints>
    {
        /// <summary>
        /// MIN_GSI and MAX_GSI give the valid GSI range.
        /// </summary>
        private const int ORIGINAL_PARTS_SIZE = 8, MAX_GSI = 100, MAX_MI = 50, MAX_D = 1, MIN_GSI = 0, HOEK_PARTS_SIZE = 16, DEFAULT_NUM_ROWS = 5;

        /// <summary>
        /// Supplies the short length and pressure unit labels shown in the CSV column titles.
        /// </summary>
        private Units _units;

        /// <summary>
        /// Import layout flags, set only through UpdateFunctionParameters and read when a CSV file
        /// is loaded.
        /// </summary>
        private bool is3D, use_modulus;
        private EvviVik.Plane2DType plane_type;
        /// <summary>
        /// Besides UpdateFunctionParameters, readSlide2DFile also writes this from the
        /// strength-type line of a 2D .fn6 file.
        /// </summary>
        private DiscreteFunctionStrengthFunction.eDiscreteFunctionType function_type;

        /// <summary>
        /// Only the units are kept here. The file filter offers text/CSV files and .fn6 function
        /// files, and the extension of the chosen file then picks the loader.
        /// </summary>
        public DiscreteFunctionDataGridViewModel(Units units, Dictionary<string, System.Tuple<string, int, bool>> columns, DelayedObservableCollection<DiscreteFunctionPoints> data_points, string title)
            : base(data_points, columns, title, true, "Text files (*.txt; *.csv)|*.txt; *.csv|Slide 2D function files (*.fn6)|*.fn6|All Files(*.*)|*.*")
        { _units = units; }

        public override void LoadPointsFromFile(string file_name)
        {

            // Any name ending in "fn6" goes to the native reader, and every other file goes
            // through the CSV import dialog.
            if (file_name.EndsWith("fn6")) // slide 2d format
            {
                // A failed or empty read still leaves the grid with five blank rows to edit.
                // readFile returns false only for an unrecognised header; after any other error it
                // shows a message and returns true, so the count test is what catches an empty
                // result.
                if (readFile(file_name) == false || points.Count == 0)
                {
                    for (int i = 0; i < DEFAULT_NUM_ROWS; i++)
                    { points.Add(new DiscreteFunctionPoints()); } // default
                }
            }
            else
            {
                // Expected columns come in a fixed order: coordinates, then the strength
                // parameters for the current function type, then an optional modulus. The row
                // mapping below indexes parsed values by this same order.
                List<string> xstring = new List<string>();
                if (!is3D)
                {
                    // A 2D function has one in-plane coordinate column, labelled X for the XZ
                    // plane and Y for any other plane.
                    xstring.Add(plane_type == EvviVik.Plane2DType.XZ_PLANE ?
                       string.Format("X ({0})", _units.length(Units.LabelLength.SHORT)) : string.Format("Y ({0})", _units.length(Units.LabelLength.SHORT)));
                }
                else
                {
                    xstring.Add("X (" + _units.length(Units.LabelLength.SHORT) + ")");
                    xstring.Add("Y (" + _units.length(Units.LabelLength.SHORT) + ")");
                }

                xstring.Add("Z (" + _units.length(Units.LabelLength.SHORT) + ")");

                // Drained adds C and Phi, undrained adds Cu, and Hoek-Brown adds GSI, mi, D and
                // UCS, each pressure column carrying the current unit label.
                if (function_type == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_DRAINED)
                {
                    xstring.Add(string.Format("C ({0})", _units.pressure(Units.LabelLength.SHORT)));
                    xstring.Add("Phi (°)");
                }
                else if (function_type == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_UNDRAINED)
                {
                    xstring.Add(string.Format("Cu ({0})", _units.pressure(Units.LabelLength.SHORT)));
                }
                else if (function_type == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_HOEKBROWN)
                {
                    xstring.Add("GSI");
                    xstring.Add("mi");
                    xstring.Add("D");
                    xstring.Add(string.Format("UCS ({0})", _units.pressure(Units.LabelLength.SHORT)));
                }

                if (use_modulus) //modulus column
                {
                    xstring.Add(string.Format("Modulus ({0})", _units.pressure(Units.LabelLength.SHORT)));
                }

                //First put a csv parser window that shows the correct rows to get from, etc.
                CSVImporterConstructor csvParserConstructor = new CSVImporterConstructor(file_name, 1, xstring.ToArray());

                //You can also pass in a validation rule
                csvParserConstructor.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
                RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(csvParserConstructor);

                // A cancelled dialog returns at once and leaves the current points untouched.
                if (!csvParserConstructor.DialogResult)
                {
                    return;
                }

                ReadCSVDataAsDoubleArray p = new ReadCSVDataAsDoubleArray(file_name, MIN_GSI, MAX_GSI);
                p.SetDelimiters(csvParserConstructor.Delimiters);

                //Get the column index of the column name - add _startColumn  =1 if assigning by name 
                p.AssignColumnByOrder(xstring.Select(title => csvParserConstructor.GetColumnIndex(title)).ToArray());

                // Header rows chosen in the dialog are skipped before the numeric parse.
                p.NumberOfLinesToSkip = csvParserConstructor.RowsToSkip;

                List<DiscreteFunctionPoints> loadedFuncPoints = new List<DiscreteFunctionPoints>();

                using (new WaitCursor())
                {
                    // Each parsed row is an array of doubles in the xstring order. For example, a
                    // 3D drained row with modulus reads [X, Y, Z, C, Phi, Modulus].
                    List<double[]> doubleList = new List<double[]>();
                    p.GetDataFromFile(doubleList);

                    foreach (var row in doubleList)
                    {
                        DiscreteFunctionPoints row_pt = new DiscreteFunctionPoints();

                        if (!is3D)
                        {
                            // Only the axis of the chosen plane is taken from column 0, and Z
                            // comes from column 1. The other axis keeps the value a new point
                            // starts with.
                            row_pt.X = (plane_type == EvviVik.Plane2DType.XZ_PLANE) ? row[0] : row_pt.X;
                            row_pt.Y = (plane_type == EvviVik.Plane2DType.YZ_PLANE) ? row[0] : row_pt.Y;
                            row_pt.Z = row[1];
                        }
                        else
                        {
                            row_pt.X = row[0];
                            row_pt.Y = row[1];
                            row_pt.Z = row[2];
                        }

                        // The modulus sits right after the strength columns. A 2D drained layout
                        // [coord, Z, C, Phi, Modulus] gives index 4, and a 3D Hoek-Brown layout
                        // [X, Y, Z, GSI, mi, D, UCS, Modulus] gives index 7.
                        int modulusIndex = 0;
                        if (function_type == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_DRAINED)
                        {
                            row_pt.C = is3D ? row[3] : row[2];
                            row_pt.Phi = is3D ? row[4] : row[3];
                            modulusIndex = is3D ? 5 : 4;
                        }
                        else if (function_type == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_UNDRAINED)
                        {
                            row_pt.Cu = is3D ? row[3] : row[2];
                            modulusIndex = is3D ? 4 : 3;
                        }
                        else
                        {
                            // Any type other than drained or undrained is read with the
                            // four-column GSI, mi, D, UCS layout, starting after the coordinates.
                            row_pt.Gsi = is3D ? row[3] : row[2];
                            row_pt.Mi = is3D ? row[4] : row[3];
                            row_pt.D = is3D ? row[5] : row[4];
                            row_pt.UCS = is3D ? row[6] : row[5];
                            modulusIndex = is3D ? 7 : 6;
                        }

                        if (use_modulus)
                        {
                            row_pt.Modulus = row[modulusIndex];
                        }

                        loadedFuncPoints.Add(row_pt);
                    }
                }

                // The grid is replaced only after every row has been parsed, so an exception while
                // reading or mapping rows leaves the old points in place.
                points.Clear();
                points.AddRange(loadedFuncPoints);
            }

        }

        //Load the previous discrete function fn6 files into the data grid
        public bool readFile(string fileName)
        {
            // An exception here, including a missing file, is shown in a message box and the
            // method then returns true.
            try // to read file
            {
                // The stream is disposed through the StreamReader that wraps it.
                FileStream fileStream = Alphaleonis.Win32.Filesystem.File.Open(fileName, System.IO.FileMode.Open);
                using (System.IO.StreamReader sr = new System.IO.StreamReader(fileStream))
                {
                    string line = sr.ReadLine();
                    // For a 2D file, the reader is handed on positioned just after this header
                    // line.
                    if (line.Contains("Slide Discrete Function"))
                    {
                        return readSlide2DFile(sr); // 2d original cplus file
                    }

                    // A 3D file needs both marker words on its first line; otherwise the method
                    // returns false before anything is cleared.
                    if (!(line.Contains("SLIDE3D") && line.Contains("Function")))
                    {
                        // invalid file
                        MessageBox.Show("Unable to parse file.");
                        return false;
                    }
                    // The second line holds the title after a fixed 14-character prefix. The third
                    // line is skipped, and every remaining line is offered to parse_line.
                    line = sr.ReadLine(); this.set_title = line.Substring(14);
                    // Points are cleared only once the header is accepted, so an unrecognised file
                    // keeps the existing rows.
                    points.Clear();
                    sr.ReadLine();

                    line = sr.ReadLine(); //points
                    while (line != null)
                    {
                        parse_line(line);
                        line = sr.ReadLine();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error importing function file.\n" + e.Message);
            }

            return true;
        }

        /// <summary>
        /// Parses a line and adds a point to the functionPointSet
        /// lines are on format:
        /// <Point X="546.6619689" Y="546.6619689" Z="364.1100464" C="40" Cu="40" Phi="40" GSI="50" mi="10" D="0" UCS="50000" />
        /// <Point X="567.2677768" Y="567.2677768" Z="360.5157013" C="40" Cu="40" Phi="40" />
        /// </summary>
        /// <param name="line"></param>
        private void parse_line(string line)
        {
            // toNumber keeps only digits, '.' and '-' from a field and parses the result with the
            // invariant culture. For example, the field X="546.66" becomes 546.66.
            Func<string, double> toNumber = part => Convert.ToDouble(new string(part.Where(ch => char.IsDigit(ch) || ch == '.' || ch == '-').ToArray()), CultureInfo.InvariantCulture);
            string[] parts = line.Split('\t');
            // Only lines with exactly 11 tab-separated fields become points. Field 0 is skipped,
            // and fields 1 to 10 map in order to X, Y, Z, C, Cu, Phi, GSI, mi, D and UCS. Any
            // other line is ignored without a message.
            if (parts.Count() == 11)
            {
                points.Add(new DiscreteFunctionPoints
                {
                    X = toNumber(parts[1]),
                    Y = toNumber(parts[2]),
                    Z = toNumber(parts[3]),
                    C = toNumber(parts[4]),
                    Cu = toNumber(parts[5]),
                    Phi = toNumber(parts[6]),
                    Gsi = toNumber(parts[7]),
                    Mi = toNumber(parts[8]),
                    D = toNumber(parts[9]),
                    UCS = toNumber(parts[10]),
                });
            }
        }

        /// <summary>
        /// <param name="sr">The stream reader</param>
        /// Parses 2D lines of given stream. Needs to be specialized for Slide's .fn6 at this point. 
        /// <returns>Returns true if successfully parsed lines, else false</returns>
        /// </summary>
        public bool readSlide2DFile(System.IO.StreamReader sr)
        {
            // The first line after the header holds the title after a fixed 10-character prefix.
            string line = sr.ReadLine(); this.set_title = line.Substring(10);
            points.Clear();
            line = sr.ReadLine(); //strength type
            // The type is matched in the text from position 19 on: "undrained" is checked first,
            // then "hoek", and anything else means drained. If the line lacks "strength type", the
            // current function type is kept.
            if (line.Contains("strength type"))
            {
                string type = line.Substring(19);
                if (type.Contains("undrained"))
                {
                    function_type = DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_UNDRAINED;
                }
                else if (type.Contains("hoek"))
                {
                    function_type = DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_HOEKBROWN;
                }
                else
                {
                    function_type = DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_DRAINED;
                }
            }

            // Skips ahead to the first line that mentions "points".
            while ((line = sr.ReadLine()) != null && !line.Contains("points")) { }

            if (line.Contains("points: "))
            {
                // The point count is read from position 12 on. A count of zero or less, or a line
                // without "points: ", returns false. A file that ends before the count is reached
                // keeps the points read so far and returns true.
                int number_of_points = Convert.ToInt32(line.Substring(12));

                if (number_of_points > 0)
                {
                    for (int i = 0; i < number_of_points; i++)
                    {
                        line = sr.ReadLine();
                        if (line == null)
                        {
                            return true;
                        }
                        parse_slide2D_line(line);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses a 2D line and adds a point to the functionPointSet
        /// </summary>
        /// <param name="line"></param>
        private void parse_slide2D_line(string line)
        {
            char[] charSeparators = new char[] { ' ' };
            // Fields are separated by spaces with empty entries dropped, so runs of spaces count
            // as one separator. Values sit at the odd positions 1, 3, 5 and so on.
            string[] parts = line.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Count() >= ORIGINAL_PARTS_SIZE)// put the information here; originally has c, cu, phi
            {
                // X and Y both take field 1, and C and Cu both take field 5. Z comes from field 3
                // and Phi from field 7. Exactly 16 fields supply GSI, mi, D and UCS from fields 9,
                // 11, 13 and 15; any other count of 8 or more uses 50, 10, 0 and 50000 instead.
                points.Add(new DiscreteFunctionPoints
                {
                    X = Convert.ToDouble(parts[1], CultureInfo.InvariantCulture), // x/y point distance
                    Y = Convert.ToDouble(parts[1], CultureInfo.InvariantCulture),
                    Z = Convert.ToDouble(parts[3], CultureInfo.InvariantCulture),
                    C = Convert.ToDouble(parts[5], CultureInfo.InvariantCulture),
                    Cu = Convert.ToDouble(parts[5], CultureInfo.InvariantCulture),
                    Phi = Convert.ToDouble(parts[7], CultureInfo.InvariantCulture),
                    Gsi = parts.Count() == HOEK_PARTS_SIZE ? Convert.ToDouble(parts[9], CultureInfo.InvariantCulture) : 50, // GSI from hoek function
                    Mi = parts.Count() == HOEK_PARTS_SIZE ? Convert.ToDouble(parts[11], CultureInfo.InvariantCulture) : 10, // rock/soil constant
                    D = parts.Count() == HOEK_PARTS_SIZE ? Convert.ToDouble(parts[13], CultureInfo.InvariantCulture) : 0,
                    UCS = parts.Count() == HOEK_PARTS_SIZE ? Convert.ToDouble(parts[15], CultureInfo.InvariantCulture) : 50000, // Uniaxial compressive strength
                });
            }
        }

        /// <summary>
        /// Call this before LoadPointsFromFile on a CSV file, because the column list and the row
        /// mapping both read these four fields.
        /// </summary>
        public void UpdateFunctionParameters(bool is_3d, DiscreteFunctionStrengthFunction.eDiscreteFunctionType type, EvviVik.Plane2DType plane, bool use_mod)
        {
            is3D = is_3d;
            function_type = type;
            plane_type = plane;
            use_modulus = use_mod;
        }

        /// <summary>
        /// Static, so a point list can be checked without a view model. Each failing stage shows a
        /// message box and returns false.
        /// </summary>
        public static bool CheckFunctionValidity(List<DiscreteFunctionPoints> fn_points, string name, bool is_3d, EvviVik.Plane2DType plane_type, bool check_hoek_values = false)
        {
            // An empty list fails at once, before any other check.
            if (fn_points.Count <= 0)
            {
                MessageBox.Show("Error, must have at least one row of points in all functions.");
                return false;
            }

            bool return_val = false;
            string return_message = "";
            if (check_hoek_values)
            {
                for (int i = 0; i < fn_points.Count; i++)
                {
                    DiscreteFunctionPoints row = fn_points[i];
                    if (row.Gsi <= MIN_GSI || row.Gsi > MAX_GSI)
                    {
                        return_val = true;
                        return_message += string.Format("GSI value on line {0} is out of range. Valid value range is ({1}, {2}].\n", i + 1, MIN_GSI, MAX_GSI);
                    }

                    if (row.Mi < 0 || row.Mi > MAX_MI)
                    {
                        return_val = true;
                        return_message += string.Format("mi value on line {0} is out of range. Valid value range is [0, {1}].\n", i + 1, MAX_MI);
                    }

                    if (row.D < 0 || row.D > MAX_D)
                    {
                        return_val = true;
                        return_message += string.Format("D value on line {0} is out of range. Valid value range is [0, {1}].\n", i + 1, MAX_D);
                    }

                    if (row.UCS < 0)
                    {
                        return_val = true;
                        return_message += string.Format("UCS value on line {0} is out of range. Value must be greater than or equal to 0.\n", i + 1);
                    }
                }

                if (return_message != "")
                {
                    MessageBox.Show("Please fix the following errors in " + name + " before closing the window:\n" + return_message);
                    return false;
                }
            }

            // check for duplicate points
            if (is_3d)
            {
                var seen = new HashSet<(double, double, double)>();
                for (int j = 0; j < fn_points.Count; j++)
                {
                    if (!seen.Add((fn_points[j].X, fn_points[j].Y, fn_points[j].Z)))
                    {
                        MessageBox.Show(string.Format("Function contains duplicate points, which are not allowed. Please fix the duplicate point on line {0}.", j + 1));
                        return_val = true;
                        break;
                    }
                }
            }
            else
            {
                var seen = new HashSet<(double, double)>();
                for (int j = 0; j < fn_points.Count; j++)
                {
                    // In 2D only the in-plane axis and Z are compared: (X, Z) for the XZ plane and
                    // (Y, Z) otherwise. Points that differ only in the other axis therefore count
                    // as duplicates.
                    var curr = plane_type == EvviVik.Plane2DType.XZ_PLANE ? (fn_points[j].X, fn_points[j].Z) : (fn_points[j].Y, fn_points[j].Z);
                    if (!seen.Add(curr))
                    {
                        MessageBox.Show(string.Format("Function contains duplicate points, which are not allowed. Please fix the duplicate point on line {0}.", j + 1));
                        return_val = true;
                        break;
                    }
                }
            }

            //check with general function
            if (return_val)
            {
                return false;
            }
            // The base class check runs only after the range and duplicate checks pass.
            return GenericPlainPointsDataGridUserControlViewModel<DiscreteFunctionPoints>.CheckFunctionValidity(fn_points, name);
        }
    }


}
