using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRAVIA;
using RF3_Managed;
using Rocfall3;
using Xunit;

namespace Tests.Rocfall3
{
    /// <summary>
    /// The barrier designs 023 reads from the Data folder beside the assembly, as the build ships
    /// them. Its reader (BarrierLibraryPropData.InitBarrierDesignLibraryFromFile, which a new
    /// project's default barrier takes its first design from) holds a WaitCursor (WPF) and a barrier
    /// design is a PropertyData (a WPF colour), so they do not load under Mono: the file goes here
    /// through the CSV reader it is handed to, set as the reader sets it.
    /// </summary>
    public class DataFilesTests : IDisposable
    {
        private static readonly string DataFolder = Path.Combine(Path.GetDirectoryName(typeof(LORRAVIA.Units).Assembly.Location), "Data");

        private static readonly int[] BarrierColumns = Enum.GetValues(typeof(barrier_cols)).Cast<int>().ToArray();

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tmodels-r3data-" + Guid.NewGuid().ToString("N"));

        public DataFilesTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        // The readers' settings: ';' between fields, the given columns in order, the header lines skipped.
        private static ReadCSVDataAsStringArray Reader(string path, int linesToSkip, int[] columns)
        {
            var reader = new ReadCSVDataAsStringArray(path, 0, 100, int.MaxValue);
            reader.SetDelimiters(';');
            reader.AssignColumnByOrder(columns);
            reader.NumberOfLinesToSkip = linesToSkip;
            return reader;
        }

        private static List<string[]> ReadShipped(string file, int linesToSkip, int[] columns)
        {
            var rows = new List<string[]>();
            Assert.True(Reader(Path.Combine(DataFolder, file), linesToSkip, columns).GetDataFromFile(rows, out string error), error);
            return rows;
        }

        [Fact]
        public void BarrierDesigns_EveryRowIsReadAndTheFirstHasATestedCapacity()
        {
            List<string[]> rows = ReadShipped("rocfall_barriers.csv", 1, BarrierColumns);

            Assert.Equal(File.ReadAllLines(Path.Combine(DataFolder, "rocfall_barriers.csv")).Length - 1, rows.Count);
            // A new project's default barrier takes the first design; its capacity is read with
            // TryParse, where a blank gives 0 (not tested).
            Assert.True(double.TryParse(rows[0][(int)barrier_cols.MEL], out double mel) && mel > 0);
            // A saved barrier finds its design again by this ID when the project is opened.
            Assert.Equal(rows.Count, rows.Select(r => r[(int)barrier_cols.ID]).Where(id => id.Length > 0).Distinct().Count());
        }

        [Fact]
        public void BarrierDesigns_AShortRowIsLeftOut_AndNoFileGivesNoDesigns()
        {
            string path = Path.Combine(_folder, "rocfall_barriers.csv");
            string full = string.Join(";", BarrierColumns.Select(c => c.ToString()));
            // The second row lacks the last column (Deprecated).
            File.WriteAllLines(path, new[] { "header", full, full.Substring(0, full.LastIndexOf(';')) });

            var rows = new List<string[]>();
            Assert.True(Reader(path, 1, BarrierColumns).GetDataFromFile(rows));
            Assert.Single(rows);

            Assert.False(Reader(Path.Combine(_folder, "Data", "rocfall_barriers.csv"), 1, BarrierColumns).GetDataFromFile(rows = new List<string[]>(), out string error));
            Assert.Empty(rows);
            Assert.StartsWith("Invalid path", error);
        }
    }
}
