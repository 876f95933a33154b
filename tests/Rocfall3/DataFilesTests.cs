using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LORRAVIA;
using RF3_Managed;
using Rocfall3;
using Xunit;

namespace Tests.Rocfall3
{
    /// <summary>
    /// The data files 023 reads from the Data folder beside the assembly, as the build ships them.
    /// The readers (BarrierLibraryPropData.InitBarrierDesignLibraryFromFile, which a new project's
    /// default barrier takes its first design from, RockDensityCommonTypeLibrary and
    /// MaterialDataCommonTypeLibrary) hold a WaitCursor (WPF) and a barrier design is a PropertyData
    /// (a WPF colour), so they do not load under Mono: each file goes here through the CSV reader
    /// they hand it to, set as they set it, and through the row classes that load.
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

        private static double Number(string text) => double.Parse(text, CultureInfo.CurrentCulture);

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

        [Fact]
        public void RockDensities_EveryValueOfEveryRowIsANumber()
        {
            List<string[]> rows = ReadShipped("RockProperties.csv", 2, new[] { 0, 1, 2, 3, 4, 5, 6, 7 });
            var units = new LORRAVIA.Units();

            Assert.NotEmpty(rows);
            foreach (string[] r in rows)
            {
                // As RockDensityCommonTypeLibrary builds each preset; a value that does not parse becomes NaN.
                var preset = new RockDensityCommonType(units, r[4], r[7], r[2], r[3], r[5], r[6], r[0], r[1]);
                Assert.False(string.IsNullOrEmpty(preset.type));
                Assert.DoesNotContain(new[] { preset.mean, preset.stdev, preset.min, preset.max }, double.IsNaN);
            }
        }

        [Fact]
        public void ContactPresets_EveryRowParsesInBothModes()
        {
            // As MaterialDataCommonTypeLibrary builds the presets: a number that does not parse
            // throws and ends the load there.
            List<string[]> lumped = ReadShipped("LumpedMassProperties.csv", 2, Enumerable.Range(0, 9).ToArray());
            List<string[]> rigid = ReadShipped("RigidbodyProperties.csv", 2, Enumerable.Range(0, 10).ToArray());

            Assert.NotEmpty(lumped);
            Assert.NotEmpty(rigid);
            foreach (string[] r in lumped)
            {
                var row = new MaterialDataCommonType(r[0], r[1], r[2], r[8]);
                row.set_lump_mass_values(Number(r[3]), Number(r[4]), Number(r[5]), Number(r[6]), Number(r[7]));
            }
            foreach (string[] r in rigid)
            {
                var row = new MaterialDataCommonType(r[0], string.Empty, string.Empty, r[9]);
                row.set_rigid_body_values(Number(r[1]), Number(r[2]), 0, 0, Number(r[5]), Number(r[6]), Number(r[7]), Number(r[8]));
            }
        }
    }
}
