using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Reads a .dtm file of triangle groups, plus the .str file it names, which holds the point
    /// coordinates.
    /// </summary>
    public class DTMReader
    {
        // member variables
        string STRfilePath;
        string log;
        bool retVal;

        List<IList<IndexTriangle>> trisolations = new List<IList<IndexTriangle>>();
        string rawText;
        string axisRecord;
        List<IList<Tuple<int, IndexTriangle, int, int, int>>> trisolationsWithNeighbourTriangles = new List<IList<Tuple<int, IndexTriangle, int, int, int>>>();
        List<Point3D> coordinates = new List<Point3D>();

        public DTMReader(string filePath)
        {
            var strBuilder = new System.Text.StringBuilder();
            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing.
            using (var file = new System.IO.StreamReader(File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
            {
                retVal = true;
                string currLine = "";

                // First line should contain the name of the .str file.
                currLine = file.ReadLine();
                // Every .dtm line read is kept for RawText, including the header lines that are
                // skipped.
                strBuilder = strBuilder.AppendLine(currLine);
                STRfilePath = currLine.Split(',')[0];

                // On failure only Log and RetVal are set. No .str file is read and RawText stays
                // null.
                if (STRfilePath.Contains(".str") == false)
                {
                    log = "Error reading .dtm file. First line, first field should contain .str file.";
                    retVal = false;
                }
                else
                {
                    // Lines up to and including the first TRISOLATION line are recorded but not
                    // parsed.
                    while ((currLine = file.ReadLine()) != null) 
                    {
                        strBuilder = strBuilder.AppendLine(currLine);
                        if (currLine.Contains("TRISOLATION"))
                        {
                            break;
                        }
                    }

                    List<Tuple<int, IndexTriangle, int, int, int>> trisolationsWithNeighboursBuilder = new List<Tuple<int, IndexTriangle, int, int, int>>();
                    List<IndexTriangle> trisolationTriangleBuilder = new List<IndexTriangle>();
                    while ((currLine = file.ReadLine()) != null)
                    {
                        strBuilder = strBuilder.AppendLine(currLine);
                        // A marker line closes the current group, and empty groups are never
                        // added. A group still open when the file ends without a marker is not
                        // stored.
                        if (currLine.Contains("TRISOLATION") || currLine.Contains("OBJECT") || currLine.Contains("END"))
                        {
                            if (trisolationTriangleBuilder.Any())
                            {
                                trisolations.Add(trisolationTriangleBuilder);
                                trisolationsWithNeighbourTriangles.Add(trisolationsWithNeighboursBuilder);
                                trisolationTriangleBuilder = new List<IndexTriangle>();
                                trisolationsWithNeighboursBuilder = new List<Tuple<int, IndexTriangle, int, int, int>>();
                            }
                        }
                        else
                        {
                            // Example: "5, 1, 2, 3, 0, 0, 0," becomes 5,1,2,3,0,0,0 once spaces
                            // and the trailing empty field are removed, and the triangle gets
                            // indices 0, 1, 2.
                            currLine = currLine.Replace(" ", string.Empty);
                            var fields = currLine.Split(',').ToList();

                            // Remove empty field at end of line
                            fields.RemoveAt(fields.Count - 1);
                            // A field that is not an integer makes int.Parse throw
                            // FormatException.
                            int[] fieldData = Array.ConvertAll(fields.ToArray(), x => int.Parse(x));

                            // First field appears to be some sort of ID. Will not use it for reading coordinate indices.
                            IndexTriangle it = new IndexTriangle(fieldData[1] - 1, fieldData[2] - 1, fieldData[3] - 1);
                            // Indices in the file are 1-based, so they are stored minus one to
                            // index Coordinates.
                            trisolationTriangleBuilder.Add(it);
                            trisolationsWithNeighboursBuilder.Add(new Tuple<int, IndexTriangle, int, int, int>(fieldData[0], it, fieldData[4], fieldData[5], fieldData[6]));
                        }
                    }
                }
            }

            if (retVal)
            {
                // The .str name is resolved against the .dtm file's folder using '\\'. With no
                // backslash, LastIndexOf gives -1 and only the name is used.
                filePath = filePath.Substring(0, filePath.LastIndexOf('\\') + 1) + STRfilePath;
                using (var file = new System.IO.StreamReader(File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)))
                {
                    // The first .str line is a header and is never parsed.
                    string currLine = file.ReadLine();

                    while ((currLine = file.ReadLine()) != null)
                    {
                        // A first field of '0' marks the axis record or a padding record; anything else holds coordinates.
                        var fields = currLine.Split(',');

                        // Only the first '0' record becomes the axis record. Each later one adds a
                        // double.MaxValue point so that triangle indices still line up with their
                        // coordinates.
                        if (fields[0] == "0")
                        {
                            if (axisRecord == null)
                            {
                                axisRecord = currLine;
                            }
                            else
                            {
                                coordinates.Add(new Point3D(double.MaxValue, double.MaxValue, double.MaxValue));
                            }
                        }
                        else
                        {
                            // Field 2 becomes X and field 1 becomes Y. The invariant culture keeps
                            // '.' as the decimal separator on any locale.
                            coordinates.Add(new Point3D(Convert.ToDouble(fields[2], System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(fields[1], System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(fields[3], System.Globalization.CultureInfo.InvariantCulture)));
                        }
                    }
                }

                log = "Successfully imported .dtm/.str file pair";
                rawText = strBuilder.ToString();
            }
        }

        #region Properties
        /// <summary>
        /// List of Point3D read from the .str file. <br />
        /// A padding record is stored as a point at double.MaxValue so that the indices stay aligned.
        /// </summary>
        public List<Point3D> Coordinates { get => coordinates; set => coordinates = value; }
        /// <summary>
        /// List of IList of IndexTriangle. <br />
        /// List of triangles makes up a Trisolation. <br />
        /// List of Trisolations make up a single DTM file. <br />
        /// Use the appropriate IndexTriangle and index it into the coordinates above to get the X, Y, and Z, <br />
        /// respectively at the desired index.
        /// </summary>
        public List<IList<IndexTriangle>> Trisolations { get => trisolations; set => trisolations = value; }
        /// <summary>
        /// Text log of the results of DTM import.
        /// </summary>
        public string Log { get => log; set => log = value; }
        /// <summary>
        /// Did the DTM/STR file import complete successfully?
        /// </summary>
        public bool RetVal { get => retVal; set => retVal = value; }
        /// <summary>
        /// List of IList of Tuple&lt;int, IndexTriangle, int, int, int&gt;.
        /// Similar to Trisolations above except each Tuple also holds the ID of the triangle (Item1) <br />
        /// and the last three fields of its line in the .dtm file (Item3, Item4, Item5). <br />
        /// The order is the same as in Trisolations.
        /// </summary>
        public List<IList<Tuple<int, IndexTriangle, int, int, int>>> TrisolationsWithNeighbourTriangles { get => trisolationsWithNeighbourTriangles; set => trisolationsWithNeighbourTriangles = value; }
        /// <summary>
        /// Name of the .str file given in the first line of the .dtm file. <br />
        /// This is provided in order to provide a hook if ever the .str data needs to be utilized.
        /// </summary>
        public string STRfilePath1 { get => STRfilePath; set => STRfilePath = value; }
        /// <summary>
        /// Raw text of the .dtm file. This may be important to import operations.
        /// </summary>
        public string RawText { get => rawText; set => rawText = value; }
        /// <summary>
        /// Supposed to be of type AXIS RECORD but actual type isn't known.
        /// </summary>
        public string AxisRecord { get => axisRecord; set => axisRecord = value; }


        #endregion
    }
}
