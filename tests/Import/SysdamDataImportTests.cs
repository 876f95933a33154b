/*
 * Builds a small workbook with libxl and checks that SysdamDataImporter reads it. The workbook has
 * an Instruments sheet whose sensor row holds its coordinates as text, and a data sheet named
 * after that sensor with one time/value row. The test expects the text "100" and "250" to come
 * back as the numbers 100 and 250, and one time entry. xUnit makes a new instance for each test,
 * so the constructor and Dispose give each run its own temp folder and remove it.
 */
using System;
using System.IO;
using LORRAVIA;
using libxl;
using Xunit;

namespace Tests.Import
{
    /// <summary>
    /// SysdamDataImporter reads an instruments sheet (sensor names and North/East coordinates) and
    /// one data sheet per sensor; DatapointImporter runs it without a long action handler first.
    /// </summary>
    public class SysdamDataImportTests : IDisposable
    {
        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits with no hyphens, so each instance gets a
        /// separate folder name.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sysdam-import-" + Guid.NewGuid().ToString("N"));

        public SysdamDataImportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TextCoordinateCells_AreStoredAsTheirNumbers()
        {
            var book = new XmlBook();
            Sheet instruments = book.addSheet("Instruments");
            instruments.writeStr(0, 0, "Id", null);
            instruments.writeStr(0, 1, "Name", null);
            instruments.writeStr(0, 2, "North", null);
            instruments.writeStr(0, 3, "East", null);
            instruments.writeStr(1, 0, "1", null);
            instruments.writeStr(1, 1, "S1", null);
            instruments.writeStr(1, 2, "100", null);
            instruments.writeStr(1, 3, "250", null);
            Sheet data = book.addSheet("S1");
            // Header and data cells start at column 1, and column 0 of the data sheet stays empty.
            data.writeStr(0, 1, "Time", null);
            data.writeStr(0, 2, "Value", null);
            data.writeStr(1, 1, "05/03/2021 14:30:00", null);
            data.writeStr(1, 2, "4", null);
            string path = Path.Combine(_dir, "sysdam.xlsx");
            book.save(path);

            var importer = new SysdamDataImporter(path, null);

            // The importer's warning is the assertion message, so a failed import shows its
            // reason.
            Assert.True(importer.ImportFile(out string warning, out bool hasDuplicate), warning);
            SysdamDataInfo sensor = importer.InstrumentInfoDictionary["S1"];
            Assert.Equal(100.0, sensor.North);
            Assert.Equal(250.0, sensor.East);
            Assert.Single(sensor.TimeDataDictionary);
        }
    }
}
