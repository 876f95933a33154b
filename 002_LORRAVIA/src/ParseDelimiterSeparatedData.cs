/*
 * Reads one or more delimiter-separated text files into rows of trimmed string fields. The
 * constructor copies the paths and parses at once. GetColNum first scans every file for the first
 * line whose leading gCol fields all parse as numbers, which fixes NumColumns and StartTableValue.
 * ParseFile then reads the files again and builds Datagrid rows sized by NumColumns, or for
 * seismic input only from lines starting with a space or digit. After each file, rows shorter than
 * the longest row are dropped.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using File = Alphaleonis.Win32.Filesystem.File;

namespace LORRAVIA
{
    public class ParseDelimiterSeparatedData
    {
        /// <summary>
        /// Stays -1 when no line in any file qualifies as numeric, and ParseFile treats -1 as "size
        /// each row by its own field count".
        /// </summary>
        public int NumColumns
        {
            get { return _numColumns; }
        }

        /// <summary>
        /// A 1-based line number counted across all files in order, so it can point into a later
        /// file.
        /// </summary>
        public int StartTableValue
        {
            get { return _startTableValue; }
        }

        /// <summary>
        /// Holds one entry per file: the cumulative line number of that file's first line. For
        /// example, a first file of 5 lines followed by a second file gives [1, 6].
        /// </summary>
        public List<Int32> Headerlines
        {
            get;
            private set;
        }


        private readonly string[] _fileNames;
        private readonly int _gridColumns;
        private int _numColumns;
        private readonly char[] dataDelimiters;
        private int _startTableValue;

        public ParseDelimiterSeparatedData(string[] filePaths, int gCol,
                                           char[] delimiters, bool isSeismic)
        {
            // Copying keeps later changes to the caller's array from altering which files are
            // read.
            _fileNames = new string[filePaths.Length];
            Array.Copy(filePaths, _fileNames, filePaths.Length);

            _gridColumns = gCol;
            _numColumns = -1;
            _startTableValue = -1;
            dataDelimiters = delimiters;

            Datagrid = new List<string[]>();
            Headerlines = new List<int>();

            // Parsing runs inside the constructor, so every property is populated when it returns,
            // and file errors surface from here.
            ParseFile(isSeismic);
        }

        public List<string[]> Datagrid
        {
            get;
            set;
        }

        private void ParseFile(bool isSeismic)
        {
            GetColNum();
            for (var j = 0; j < _fileNames.Length; j++)
            {
                using (var reader = new StreamReader(File.Open(_fileNames[j], FileMode.Open))) {

                    while (true) {
                        var line = reader.ReadLine();
                        if (line == null)
                            break;
                        // Empty entries are removed, so "1,,2" split on ',' yields two fields and
                        // later values shift left instead of leaving an empty column.
                        var split = line.Split(dataDelimiters, StringSplitOptions.RemoveEmptyEntries);

                        string[] parseLine = null;
                        if (!isSeismic) {
                            // With NumColumns fixed, a line that splits into more fields than
                            // NumColumns keeps only its first NumColumns fields.
                            if (NumColumns != -1)
                                parseLine = new string[NumColumns];
                            else
                                parseLine = new string[split.Count()];
                        }
                        else {
                            // Lines that are empty or start with any other character produce no
                            // row at all.
                            if (line.Length > 0 &&
                                (line.First() == ' ' || line.First() == '0' || line.First() == '1' ||
                                line.First() == '2' || line.First() == '3' || line.First() == '4' ||
                                line.First() == '5' || line.First() == '6' || line.First() == '7' ||
                                line.First() == '8' || line.First() == '9')) {
                                parseLine = new string[split.Count()];
                            }
                        }

                        // A line with fewer fields than the row length leaves the trailing entries
                        // null.
                        if (parseLine != null) {
                            var count = 0;
                            foreach (var value in split) {
                                if (count >= parseLine.Length)
                                    break;
                                parseLine[count] = value.Trim();
                                count++;
                            }
                            Datagrid.Add(parseLine);
                        }
                    }

                    // Datagrid accumulates across files, so this filter reruns over earlier files'
                    // rows too. For example, row lengths 3, 3 and 2 keep only the two rows of
                    // length 3.
                    var maxLength = 0;
                    foreach (var value in Datagrid) {
                        if (value.Count() > maxLength)
                            maxLength = value.Count();
                    }

                    var newDatatable = new List<string[]>();
                    foreach (var value in Datagrid) {
                        if (value.Count() == maxLength)
                            newDatatable.Add(value);
                    }
                    Datagrid.Clear();
                    foreach (var value in newDatatable) {
                        Datagrid.Add(value);
                    }
                }
            }
        }

        private void GetColNum()
        {
            // The counter is not reset per file, which makes line numbers cumulative across files.
            var count = 1;
            var isColumnIdentified = true;
            for (var j = 0; j < _fileNames.Length; j++)
            {
                Headerlines.Add(count);
                using (var reader = new StreamReader(File.Open(_fileNames[j], FileMode.Open))) {
                    var isNumeric = true;
                    var line = reader.ReadLine();
                    while (line != null) {
                        var split = line.Split(dataDelimiters, StringSplitOptions.RemoveEmptyEntries);
                        isNumeric = true;
                        // Such lines are only counted. The check also keeps split[i] below in
                        // range.
                        if (split.Count() < _gridColumns) {
                            count++;
                            line = reader.ReadLine();
                            continue;
                        }

                        for (var i = 0; i < _gridColumns; i++) {
                            double result;
                            // TryParse uses the current culture, so decimal separators follow the
                            // system settings.
                            if (!double.TryParse(split[i], out result)) {
                                isNumeric = false;
                                break;
                            }
                        }
                        // isColumnIdentified is cleared after the first match, so only the first
                        // qualifying line in any file sets these values.
                        if (isNumeric & isColumnIdentified) {
                            _numColumns = split.Count();
                            _startTableValue = count;
                            isColumnIdentified = false;
                        }
                        count++;
                        line = reader.ReadLine();
                    }
                }
            }
        }
    }
}
