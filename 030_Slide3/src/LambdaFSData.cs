/*
 * Loads lambda/factor-of-safety series from the text file written at the end of a run and turns
 * them into typed records. ReadLambdaFSResults builds the file path from the project location, and
 * ReadLambdaFSData scans the lines for block markers. Each marker is handed to one of three block
 * readers, which share the line index through ref and leave it on the line where they stopped. A
 * variable block becomes a LambdaFSData, a ratio block a LambdaFSRatioData with force and moment
 * series, and a fit-line block a LambdaFSBestFitData with a second series. GetDimension is
 * overridden so each record is wrapped in the dimension object that matches its subclass.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using LORRAVIA;

namespace Slide3 {
    public class LambdaFSBestFitData : LambdaFSData {
        /// <summary>
        /// Second series, kept parallel to data: index i of each list comes from the same row of a
        /// fit-line block.
        /// </summary>
        public List<double> data2;
        public string data_type2;

        public LambdaFSBestFitData(string surf, string data_name1, string data_name2) : base(surf, data_name1) {
            data_type2 = data_name2;
            data2 = new List<double>();
        }

        public override DataTypeLambdaFSDimension GetDimension() {
            return new DataTypeLambdaFSBestFitDimension(this);
        }

        public void add_data2(double val) {
            data2.Add(val);
        }
    }

    public class LambdaFSRatioData : LambdaFSData {
        /// <summary>
        /// moment_data and force_data are filled in step with data, so index i of all three lists
        /// comes from the same file row.
        /// </summary>
        public List<double> moment_data;
        public List<double> force_data;

        public LambdaFSRatioData(string surf, string data_name) : base(surf, data_name) {
            moment_data = new List<double>();
            force_data = new List<double>();
        }

        public override DataTypeLambdaFSDimension GetDimension() {
            return new DataTypeLambdaFSRatioDimension(this);
        }

        public void add_moment_data(double val) {
            moment_data.Add(val);
        }

        public void add_force_data(double val) {
            force_data.Add(val);
        }
    }

    public class LambdaFSData {
        public List<double> data;
        public string surface_name;
        public string data_type;
        const string LAMBDA_FS_FILE_NAME = "lambda_fos";
        protected const char SEPERATOR = ',';
        public LambdaFSData(string surf, string data_name) { 
            surface_name = surf;
            data_type = data_name;
            data = new List<double>(); 
        }

        public void add_data(double val) {
            data.Add(val);
        }

        public virtual DataTypeLambdaFSDimension GetDimension() {
            return new DataTypeLambdaFSDimension(this);
        }


        //this will read the lambdafs resutls at the end of a single GLE run. At the end of a run there will be a text file outputted
        //which contains list of all the lambda_fs minima. It is a list of all the local minimas with combination for LambdaX, aprime, LambdaY and the locations
        //this information gets used to plot where each of those points are on LambdaX, LambdaY and aprime space
        public static string getGlobalMinFilename(string baseFilename) {
            // Appends the fixed file name and the .sl3p extension to whatever folder name
            // Results.getResultsFolderName derives from the base name.
            return Results.getResultsFolderName(baseFilename) + LAMBDA_FS_FILE_NAME + ".sl3p";
        }
        public static bool ReadLambdaFSResults(string proj_location, bool multi_minima, out string log, out List<LambdaFSData> lambda_fs_data) {
            log = null;
            // The path is the project's directory plus its file name without the extension, e.g.
            // dir/model.ext gives dir/model (with the platform separator).
            string path = System.IO.Path.GetDirectoryName(proj_location) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(proj_location) ;

            string loc = getGlobalMinFilename(path);

            bool success = ReadLambdaFSData(out lambda_fs_data, multi_minima, loc);
            if (!success) {
                log = "Error reading stats results";
            }

            return success;
        }

        /// <summary>
        /// Returns false if the file is missing or has no lines. Returns true with an empty list if
        /// no marker line is found.
        /// </summary>
        public static bool ReadLambdaFSData(out List<LambdaFSData> lambda_fs_data, bool multi_minima, string statsFilename) {
            lambda_fs_data = new List<LambdaFSData>();
            int currentLine = 0;

            if (!System.IO.File.Exists(statsFilename))
                return false;
            string[] resultsLines = System.IO.File.ReadAllLines(statsFilename);
            int count = resultsLines.Length;
            if (count < 1)
                return false;

            // Lines that match none of the three markers are skipped. A block reader leaves
            // currentLine on the blank line after its data, or past the end, and the increment
            // below steps over it. If any reader returns false, parsing stops, and the blocks read
            // before it stay in lambda_fs_data.
            while (currentLine < count) {
                switch (resultsLines[currentLine]) {
                    case "* SurfaceID and VarID":
                        if (!ReadSurfaceVariable(lambda_fs_data, multi_minima, ref resultsLines, ref currentLine)) {
                            return false;
                        }
                        break;
                    case "* SurfaceID and Ratio":
                        if (!ReadSurfaceRatio(lambda_fs_data, multi_minima, ref resultsLines, ref currentLine)) {
                            return false;
                        }
                        break;
                    case "* SurfaceID and FitLine":
                        if (!ReadSurfaceFitLine(lambda_fs_data, multi_minima, ref resultsLines, ref currentLine)) {
                            return false;
                        }
                        break;
                }
                currentLine++;
            }

            return true;
        }

        /// <summary>
        /// Expects the marker line, then a line with exactly two comma-separated fields (surface
        /// name and variable ID), then optional blank lines, one header line, and data rows up to
        /// the next blank line or the end of the file.
        /// </summary>
        protected static bool ReadSurfaceVariable(List<LambdaFSData> lambda_fs_data, bool multi_minima, ref string[] resultsLines, ref int currentLine) {
            //Next line will be a header
            currentLine++;
            double temp;

            // parse element line
            //"SurfaceID   ,  Var_ID"
            string[] fields = resultsLines[currentLine].Split(SEPERATOR);
            //ignore the rest of the file, as this behavior has not been implemented
            if (fields.Length != 2)
                return false;
            string surface_name = fields[0].Trim();
            string data_type = fields[1].Trim();

            if (!multi_minima) {
                // Unless multiple minima are kept, the surface name is cut at its first space,
                // e.g. "S1 (2)" becomes "S1".
                surface_name = surface_name.Split(' ')[0];
            }
            LambdaFSData data = new LambdaFSData(surface_name, data_type);

            //Read the next 2 lines
            currentLine++;
            // Skips any blank lines between the ID line and the header; the header itself is
            // skipped by the increment after this loop.
            while (currentLine < resultsLines.Length && string.IsNullOrWhiteSpace(resultsLines[currentLine])) {
                currentLine++;
            }
            //skip header line
            currentLine++;

            //Then start reading data
            while (currentLine < resultsLines.Length && !string.IsNullOrWhiteSpace(resultsLines[currentLine])) {
                // read line
                //"Iteration, Data + ..."
                fields = resultsLines[currentLine].Split(SEPERATOR);
                if (fields.Length < 2)
                    return false;
                // Only field 1 is used, and the iteration in field 0 is ignored. If a value cannot
                // be parsed, TryParse sets temp to 0 and that 0 is still added. InvariantCulture
                // makes '.' the decimal point whatever the machine's locale.
                double.TryParse(fields[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp);

                data.add_data(temp);

                // continue data block
                currentLine++;
            }
            // The record is added even when it has no data rows.
            lambda_fs_data.Add(data);
            return true; 
        }

        /// <summary>
        /// Same layout as ReadSurfaceVariable, but the ID line must have exactly four fields, of
        /// which only the first two are used. Each row supplies data, force and moment in fields 1,
        /// 2 and 3.
        /// </summary>
        protected static bool ReadSurfaceRatio(List<LambdaFSData> lambda_fs_data, bool multi_minima, ref string[] resultsLines, ref int currentLine) {
            //Next line will be a header
            currentLine++;

            // parse element line
            //"SurfaceID   ,  Var_ID"
            string[] fields = resultsLines[currentLine].Split(SEPERATOR);
            //ignore the rest of the file, as this behavior has not been implemented
            if (fields.Length != 4)
                return false;
            string surface_name = fields[0].Trim();
            string data_type = fields[1].Trim();

            if (!multi_minima) {
                surface_name = surface_name.Split(' ')[0];
            }
            LambdaFSRatioData data = new LambdaFSRatioData(surface_name, data_type);

            //Read the next 2 lines
            currentLine++;
            while (currentLine < resultsLines.Length && string.IsNullOrWhiteSpace(resultsLines[currentLine])) {
                currentLine++;
            }
            //skip header line
            currentLine++;

            //Then start reading data
            while (currentLine < resultsLines.Length && !string.IsNullOrWhiteSpace(resultsLines[currentLine])) {
                // read line
                //"Iteration, Data + ..."
                fields = resultsLines[currentLine].Split(SEPERATOR);
                if (fields.Length < 4)
                    return false;
                double tempData;  double tempForce; double tempMoment;
                // Each of the three values becomes 0 independently when its field fails to parse,
                // so one bad field does not drop the row.
                double.TryParse(fields[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempData); double.TryParse(fields[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempForce); double.TryParse(fields[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempMoment);

                data.add_data(tempData);
                data.add_force_data(tempForce);
                data.add_moment_data(tempMoment);

                // continue data block
                currentLine++;
            }
            lambda_fs_data.Add(data);
            return true;
        }

        /// <summary>
        /// Same layout again, but the ID line holds a surface name and two data type names. Each
        /// row supplies the first series in field 1 and the second in field 2.
        /// </summary>
        protected static bool ReadSurfaceFitLine(List<LambdaFSData> lambda_fs_data, bool multi_minima, ref string[] resultsLines, ref int currentLine) {
            //Next line will be a header
            currentLine++;

            // parse element line
            //"SurfaceID   ,  Var_ID"
            string[] fields = resultsLines[currentLine].Split(SEPERATOR);
            //ignore the rest of the file, as this behavior has not been implemented
            if (fields.Length != 3)
                return false;
            string surface_name = fields[0].Trim();
            string data_type = fields[1].Trim();
            string data_type2 = fields[2].Trim();

            // Truncated at the first space, as in the other block readers.
            if (!multi_minima) {
                surface_name = surface_name.Split(' ')[0];
            }
            LambdaFSBestFitData data = new LambdaFSBestFitData(surface_name, data_type, data_type2);

            //Read the next 2 lines
            currentLine++;
            while (currentLine < resultsLines.Length && string.IsNullOrWhiteSpace(resultsLines[currentLine])) {
                currentLine++;
            }
            //skip header line
            currentLine++;

            //Then start reading data
            while (currentLine < resultsLines.Length && !string.IsNullOrWhiteSpace(resultsLines[currentLine])) {
                // read line
                //"Iteration, Data + ..."
                fields = resultsLines[currentLine].Split(SEPERATOR);
                if (fields.Length < 3)
                    return false;
                double tempData1; double tempData2;
                double.TryParse(fields[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempData1); double.TryParse(fields[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempData2);

                data.add_data(tempData1);
                data.add_data2(tempData2);

                // continue data block
                currentLine++;
            }
            lambda_fs_data.Add(data);
            return true;
        }

        public static bool IsHorizontalAxisParameter(string param) {
            // The comparisons are exact and case-sensitive, so "LambdaX" would not match.
            return param == "aprime" || param == "lambdax" || param == "lambday";
        }

        public static bool IsVerticalAxisParameter(string param) {
            return param == "MxmFx" || param == "FymFx" || param == "MymFx";
        }

        /// <summary>
        /// A new dictionary is built on every read, so changes made to the returned dictionary are
        /// lost. The last key is taken from LAMBDA_FS_MVF_DATA_LABEL at call time; if that label is
        /// set to one of the other keys, the duplicate Add throws ArgumentException.
        /// </summary>
        public static Dictionary<string, string> DataTypeToDisplayName {
            get {
                return new Dictionary<string, string>() {
                    {"aprime", "aprime" },
                    {"lambdax", "lambdax" },
                    {"lambday", "lambday" },
                    {"MxmFx", "Mx - Fx" },
                    {"FymFx", "Fy - Fx" },
                    {"MymFx", "My - Fx" },
                    { LAMBDA_FS_MVF_DATA_LABEL, "M vs F" }
                };
            }
        }

        /// <summary>
        /// Public and not readonly, so it can be reassigned at run time.
        /// </summary>
        public static string LAMBDA_FS_MVF_DATA_LABEL = "MvF";
    }
}
