using System;
using System.Collections.Generic;
using System.IO;

namespace LORRAVIA
{
    /*
     * From a php online reference for .fn2 files:
            
          Functions in a .fn2 file have the following format:
    
            SLIDE3D NORMAL/SHEAR FUNCTION - VERSION 5.8.0
            
            FUNCTION NAME: [name of function] 
            
            MULT-PLIER FROM UNITS CONV.
            
            [num] [units]
    
            [input x1] [input x1 units] [output x1] [output x1 units]
            [input x2] [input x2 units] [output x2] [output x2 units]
            [input x3] [input x3 units] [output x3] [output x3 units]
            [etc.]
            */
    public static class Fn2Reader
    {
        /// <summary>
        /// Each point pairs an input and an output value in the file's order; the units and version
        /// fields are never set by this reader.
        /// </summary>
        public struct FN2Function
        {
            public string name;
            public Units units;
            public float version;
            public List<Tuple<double, double>> points;
        }

        public static FN2Function ReadFN2File(string fileName)
        {
            // AlphaFS file open; disposing the StreamReader also closes the stream.
            using (StreamReader fileInput = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(fileName, FileMode.Open)))
            {
                return readFN2File(fileInput);
            }
        }

        /// <summary>
        /// A file with no FUNCTION NAME line, or without "num: " on the line two below it, returns
        /// a function with null points and no error.
        /// </summary>
        public static FN2Function readFN2File(StreamReader sr)
        {
            FN2Function f = default(FN2Function);
            int lineNumber = 0;
            string currentLine = sr.ReadLine(); lineNumber++;

            // Accepts a header that has NORMAL/SHEAR FUNCTION together with either SLIDE3D or
            // SLIDE; an empty file throws NullReferenceException here, not
            // IllFormedFN2FileException.
            if ((!currentLine.Contains("SLIDE3D") || !currentLine.Contains("NORMAL/SHEAR FUNCTION")) && !
                (currentLine.Contains("SLIDE") && currentLine.Contains("NORMAL/SHEAR FUNCTION")))
                throw new IllFormedFN2FileException("Expected correct file header", lineNumber);

            while (currentLine != null && !currentLine.Contains("FUNCTION NAME:"))
            {
                currentLine = sr.ReadLine(); ++lineNumber;
            }

            if (currentLine != null && currentLine.Contains("FUNCTION NAME:"))
            {
                // Skips the 15 characters of "FUNCTION NAME: ", so the label must start the line
                // with exactly one space after the colon.
                f.name = currentLine.Substring(15);
                // The line right after the name is skipped unread; the count is expected on the
                // one after it.
                sr.ReadLine(); currentLine = sr.ReadLine(); lineNumber += 2;

                string firstMarker = "num: ";
                string secondMarker = "units: ";


                if (currentLine.Contains(firstMarker))
                {
                    int firstMarkerIndex = currentLine.IndexOf(firstMarker) + firstMarker.Length;
                    int n;
                    if (currentLine.Contains(secondMarker))
                        n = Convert.ToInt32(currentLine.Substring(firstMarkerIndex, currentLine.IndexOf(secondMarker) - firstMarkerIndex));
                    else
                        n = Convert.ToInt32(currentLine.Substring(firstMarkerIndex));
                    // Exactly n lines are read; a shorter file passes null to the parser, which is
                    // wrapped as an ill-formed point error.
                    List<Tuple<double, double>> pts = new List<Tuple<double, double>>(n);
                    for (int i = 0; i < n; i++)
                    {
                        currentLine = sr.ReadLine(); ++lineNumber;
                        Tuple<double, double> coords;
                        try
                        {
                            coords = parse_fn2file_line(currentLine);
                        }
                        catch (Exception ex)
                        {
                            throw new IllFormedFN2FileException("Unable to parse data point", lineNumber, ex);
                        }
                        pts.Add(coords);
                    }
                    f.points = pts;
                }
            }
            return f;
        }

        private static Tuple<double, double> parse_fn2file_line(string line)
        {
            char[] delimiters = new char[] { ' ' };
            string[] l = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            // The split tokens are value, unit, value, unit, so indices 0 and 2 pick the two
            // values from a line laid out as in the header comment.
            return new Tuple<double, double>(Convert.ToDouble(l[0]), Convert.ToDouble(l[2]));
        }

        public class IllFormedFN2FileException : Exception
        {
            /// <summary>
            /// Line counted from 1 where reading failed.
            /// </summary>
            public int failedAtLine;

            public IllFormedFN2FileException(string m, int failedAtLine) : base(m)
            {
                this.failedAtLine = failedAtLine;
            }

            public IllFormedFN2FileException(string m, int failedAtLine, Exception ex) : base(m, ex)
            {
                this.failedAtLine = failedAtLine;
            }
        }
    }
}
