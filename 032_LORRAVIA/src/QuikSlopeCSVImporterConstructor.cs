using System;
using LORRAVIA.CSVControls;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Maps survey monitoring columns to the importer's standard columns by matching header text,
    /// so the user starts with a guessed column assignment.
    /// </summary>
    public class QuikSlopeCSVImporterConstructor : CSVImporterConstructor
    {
        /// <summary>
        /// Keeps the missing-column warning to once per importer instance, even if the spin
        /// controls are set up again.
        /// </summary>
        private bool warningShown = false;
        public class QuikSlopeCSVHeaders
        {
            public static string Easting = "Easting";
            public static string Northing = "Northing";
            public static string Height = "Height";
            public static List<string> OtherDataHeaders = new List<string> {
                "Unadjusted Slope Distance",
                "Adjusted Distance",
                "Unadjusted Slope Distance Diff",
                "Adjusted Distance Diff",
                "Easting Diff",
                "Northing Diff",
                "Height Diff",
                "Movement 2D",
                "Movement 3D",
                "Velocity 2D",
                "Velocity 3D"
            };
        }

        //Try to find as many of these as possible. But we still want to show one if only a few of them are matched.
        private string[] CSVHeaders = new string[0];

        public QuikSlopeCSVImporterConstructor(string filename, int start_col, params string[] column_names) : base(filename, start_col, column_names)
        {
        }

        /// <summary>
        /// Scores a row from 0 to 4: one point each for Easting, Northing and Height, plus one if
        /// any other-data header is present. For example, "Easting,Northing,Velocity 2D" scores 3.
        /// </summary>
        private int getNumberOfRelevantHeaders(string[] row)
        {
            // Returns 0 for a null row, so that row can never win the header search.
            if (row == null)
            {
                Console.WriteLine("getNumberofRelevantHeaders was called with a null row string array");
                return 0;
            }

            int retVal = 0;

            if (row.Contains(QuikSlopeCSVHeaders.Easting)) { retVal += 1; }
            if (row.Contains(QuikSlopeCSVHeaders.Northing)) { retVal += 1; }
            if (row.Contains(QuikSlopeCSVHeaders.Height)) { retVal += 1; }
            // Any number of other-data headers adds only 1, so the three position columns outweigh
            // extra data columns.
            if ((row.Intersect(QuikSlopeCSVHeaders.OtherDataHeaders).Any())) { retVal += 1; }

            return retVal;
        }

        /// <summary>
        /// Picks the header row and points the parser's start row at the line after it.
        /// </summary>
        private void setCSVHeaders()
        {
            //STEP 1: Step line by line through the CSV until we find the line with the most "relevant headers"
            //Assign the found line as the headers for the CSV file.
            System.IO.StreamReader sr = new System.IO.StreamReader(new System.IO.FileStream(f_name, System.IO.FileMode.Open, System.IO.FileAccess.Read), System.Text.Encoding.Default);

            int countHeadersToProcess = 50; //Depends on how far down in the CSV file the headers are. We should limit the number of rows we check for perf reasons.

            int relevantHeaders = 0;

            int currentRowIndex = 1;

            int headersRowIndex = 1;

            string currentHeaderRow;

            // Only the first 50 lines are scanned. The read happens before the count test, so line
            // 51 is read but never scored.
            while ((currentHeaderRow = sr.ReadLine()) != null && currentRowIndex <= countHeadersToProcess)
            {
                string[] splitHeaders = currentHeaderRow.Split(Delimiters);

                int relevantHeadersCount = getNumberOfRelevantHeaders(splitHeaders);

                // Strictly greater, so on a tie the earliest row wins. If nothing scores,
                // CSVHeaders stays empty and the start row stays at 2.
                if (relevantHeadersCount > relevantHeaders)
                {
                    CSVHeaders = splitHeaders;
                    relevantHeaders = relevantHeadersCount;
                    headersRowIndex = currentRowIndex;
                }

                currentRowIndex++;
            }

            sr.Dispose();

            //Set the start row to be the row after the headers row. (This is the first row that contains data)
            csvParserControlVM.StartRowValue = headersRowIndex + 1;
        }

        /// <summary>
        /// The header search has to run first, because every later check reads CSVHeaders.
        /// </summary>
        protected override void set_csv_parser_spin_controls(int col_num)
        {
            setCSVHeaders();

            //STEP 2: Check if each header we expected to exist is actually in the CSV file we are importing
            //Present a warning if some are missing.
            List<string> missingHeaders = new List<string>();

            if (!CSVHeaders.Contains(QuikSlopeCSVHeaders.Easting))
            {
                missingHeaders.Add(QuikSlopeCSVHeaders.Easting);
            }

            if (!CSVHeaders.Contains(QuikSlopeCSVHeaders.Northing))
            {
                missingHeaders.Add(QuikSlopeCSVHeaders.Northing);
            }

            if (!CSVHeaders.Contains(QuikSlopeCSVHeaders.Height))
            {
                missingHeaders.Add(QuikSlopeCSVHeaders.Height);
            }

            string warningText = "";

            if (missingHeaders.Any())
            {
                warningText += $"The following column/s are missing from the CSV file: {string.Join(", ", missingHeaders.ToArray())}.";
            }

            //STEP 3: Also show a warning if the CSV file has no additional data.
            if (!(CSVHeaders.Intersect(QuikSlopeCSVHeaders.OtherDataHeaders).Any()))
            {
                warningText += "\n\nThe CSV file contains no additional data columns.";
            }

            // Both warnings go into one message box, shown only once per instance.
            if (warningText != "" && !warningShown)
            {
                warningShown = true;
                System.Windows.MessageBox.Show(warningText, "Warning");
            }

            //STEP 4: Quik settings - find index values based on string names.

            //Use regex to capture the text within the brackets in the first column name
            System.Text.RegularExpressions.Match bracketsText = System.Text.RegularExpressions.Regex.Match(columnNames.First(), @"^.*\((.*)\)$");
            // Takes the text inside the trailing brackets of the first column name, for example
            // "(m)" gives "m". If the name has no brackets, the text is empty.
            string dataInbrackets = bracketsText.Groups.Count >= 2 ? bracketsText.Groups[1]?.Value : "";

            string[] standardColumnNamesArray = CSVImporterConstructor.GetStandardColumnNames(true, !string.IsNullOrEmpty(dataInbrackets) ? dataInbrackets : "");

            // The fourth standard column maps to the first matching other-data header, or to null
            // if there is none.
            var columnNamesMapping = new Dictionary<string, string>
            {
                { standardColumnNamesArray[0], $"{QuikSlopeCSVHeaders.Easting}" },
                { standardColumnNamesArray[1], $"{QuikSlopeCSVHeaders.Northing}" },
                { standardColumnNamesArray[2], $"{QuikSlopeCSVHeaders.Height}" },
                { standardColumnNamesArray[3], CSVHeaders.Intersect(QuikSlopeCSVHeaders.OtherDataHeaders).Any() ? CSVHeaders.Intersect(QuikSlopeCSVHeaders.OtherDataHeaders).First() : null }
            };

            int missingColumnIndex = 1;

            foreach (string columnName in columnNames)
            {
                // Throws if a column name is not one of the four mapped standard names. A null
                // mapping value gives -1.
                int csvIndex = Array.IndexOf(CSVHeaders, columnNamesMapping[columnName]);

                //Columns not found in the CSV file are assigned in order starting from the first column
                if (csvIndex == -1)
                {
                    // Each unmatched column takes the next position from 1 upward, whatever
                    // columns have already been matched.
                    setCSVGridColumnSelection(columnName, missingColumnIndex++, col_num);
                }
                else
                {
                    // Grid column selections are 1-based, so the 0-based array index is shifted by
                    // one.
                    setCSVGridColumnSelection(columnName, csvIndex + 1, col_num);
                }
            }
        }
    }
}
