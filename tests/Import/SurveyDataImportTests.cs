/*
 * Exercises the survey-data readers and the point-cloud builder on small CSV files written into a
 * per-test temporary folder, all with metric kPa units. The date-and-property readers are driven
 * as the import window drives them: choose a property, collect its non-empty dates, select the
 * range, then update the points. The column readers are driven as their importers are: preload the
 * file, read one column's or one date's values, then build points around a reference point. The
 * tests check how each format's dates are parsed, how blank or unreadable cells are treated, and
 * what a malformed or empty file raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.IO;
using LORRAVIA.IO.CSV;
using Xunit;

namespace Tests.Import
{
    using Units = LORRAVIA.Units;

    /// <summary>
    /// The survey-data importers (DatapointImporter subclasses) open a file dialog and a WPF window;
    /// these tests run their readers and point builders in the order the importers and windows call
    /// them, on a small file of each format.
    /// </summary>
    public class SurveyDataImportTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, removed with its files in Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "survey-import-" + Guid.NewGuid().ToString("N"));

        public SurveyDataImportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static Units MetricUnits()
        {
            // Every reader and builder here gets the same metric kPa unit system.
            return new Units { Unit_System = Units.UnitSystem.LORRAVIA_METRIC_KPA };
        }

        /// <summary>
        /// What CommonFormatImportWindow does once a property is picked: the non-empty dates, the
        /// whole range selected, then the points.
        /// </summary>
        private static void SelectWholeRange(CommonFormatReader reader, string property)
        {
            // The property comes first because the non-empty dates are the dates with a value for
            // it; in a test below a date whose only cell is blank drops out.
            reader.SelectedProperty = property;
            reader.SetAllNonEmptyDates();
            // The whole range runs from the first to the last of those dates.
            reader.BeginSelectedDate = reader.AllNonEmptyDates.First();
            reader.EndSelectedDate = reader.AllNonEmptyDates.Last();
        }

        [Fact]
        public void Canary_ReadsPointBlocksAndKeepsEachPointsLatestValue()
        {
            // A title line, a row of dates, then rows named id#field: easting, northing and
            // elevation give each point's position, and the other fields are properties.
            string path = Write("canary.csv",
                "Canary export\n" +
                "Name,1/5/2021 0:00:00,1/6/2021 0:00:00\n" +
                "1#Easting,100,100\n1#Northing,200,200\n1#Elevation,10,10\n1#Disp,0.5,0.7\n" +
                "2#Easting,101,101\n2#Northing,201,201\n2#Elevation,11,11\n2#Disp,0.1,\n");

            var reader = new CanaryDataReader(path, MetricUnits());
            SelectWholeRange(reader, "Disp");
            // Each point is X easting, Y northing, Z elevation and W the value on the latest date
            // in range that has one: point 1 takes 0.7 from 6 January, point 2 keeps 0.1 from 5
            // January.
            reader.UpdatePoints();

            // Month first: 5 and 6 January.
            Assert.Equal(new[] { new DateTime(2021, 1, 5), new DateTime(2021, 1, 6) }, reader.AllNonEmptyDates);
            // Point 2 has no value on the last date, so its earlier value stands.
            Assert.Equal(new[] { new Point4D(100, 200, 10, 0.7), new Point4D(101, 201, 11, 0.1) }, reader.GeometryPoints);
            // Without a projection file the coordinates are left as read.
            Assert.Equal(CommonFormatReader.PostProcessPointsResults.None, reader.postProcessResult);
        }

        [Fact]
        public void Canary_FileWithoutARequiredRowIsRejected()
        {
            // The elevation row is left out, so the constructor throws and names the missing row.
            string path = Write("canary-no-elevation.csv",
                "Canary export\nName,1/5/2021 0:00:00\n1#Easting,100\n1#Northing,200\n1#Disp,0.5\n");

            var error = Assert.Throws<Exception>(() => new CanaryDataReader(path, MetricUnits()));
            Assert.Contains("required rows: Elevation.", error.Message);
        }

        // SkyGeo, Intelltech and Geosinergia readers run their points through a post-processing step
        // that holds a WPF message box, so UpdatePoints can't run under Mono; the dates and the
        // values behind them can.

        [Fact]
        public void SkyGeo_ReadsEightDigitDatesAndLeavesOutDatesWithoutValues()
        {
            // Dates are eight-digit year-month-day headers; the third date has only a blank cell,
            // so it is not among the non-empty dates.
            string path = Write("skygeo.csv",
                "SkyGeo export\n" +
                "Name,20210105,20210205,20210305\n" +
                "1#Latitude,45.5,45.5,45.5\n1#Longitude,-73.6,-73.6,-73.6\n1#Elevation,30,30,30\n1#Disp,1,2,\n");

            var reader = new SkyGeoDataReader(path, MetricUnits());
            reader.SelectedProperty = "Disp";
            reader.SetAllNonEmptyDates();

            // Latitude, longitude and elevation rows place the point and are not listed as
            // properties, leaving only Disp.
            Assert.Equal(new[] { "Disp" }, reader.Properties.Keys);
            Assert.Equal(new[] { new DateTime(2021, 1, 5), new DateTime(2021, 2, 5) }, reader.AllNonEmptyDates);
        }

        [Fact]
        public void Intelltech_ReadsDayFirstDates()
        {
            // 05/02/2021 is read day first, as 5 February, and the time of day is kept.
            string path = Write("intelltech.csv",
                "Intelltech export\n" +
                "Name,05/02/2021 0:00:00,06/02/2021 12:30:00\n" +
                "1#Latitude,45.5,45.5\n1#Longitude,-73.6,-73.6\n1#Elevation,30,30\n1#Vel,1,2\n");

            var reader = new IntelltechDataReader(path, MetricUnits());
            reader.SelectedProperty = "Vel";
            reader.SetAllNonEmptyDates();

            Assert.Equal(new[] { new DateTime(2021, 2, 5), new DateTime(2021, 2, 6, 12, 30, 0) }, reader.AllNonEmptyDates);
        }

        [Fact]
        public void Intelltech_EmptyFileIsRejected()
        {
            // An empty file makes the constructor throw.
            string path = Write("intelltech-empty.csv", "");

            var error = Assert.Throws<Exception>(() => new IntelltechDataReader(path, MetricUnits()));
            Assert.Contains("problem reading the CSV file", error.Message);
        }

        [Fact]
        public void Geosinergia_UnreadableValueCountsAsZeroButABlankOneDoesNot()
        {
            // The 'n/a' cell keeps its date in the list, while the blank cell on the last date
            // drops that date.
            string path = Write("geosinergia.csv",
                "Geosinergia export\n" +
                "Name,2021-02-05 0:00,2021-02-06 12:30,2021-02-07 0:00\n" +
                "1#Latitude,45.5,45.5,45.5\n1#Longitude,-73.6,-73.6,-73.6\n1#Elevation,30,30,30\n1#Vel,n/a,2,\n");

            var reader = new GeosinergiaDataReader(path, MetricUnits());
            reader.SelectedProperty = "Vel";
            reader.SetAllNonEmptyDates();

            Assert.Equal(new[] { new DateTime(2021, 2, 5), new DateTime(2021, 2, 6, 12, 30, 0) }, reader.AllNonEmptyDates);
        }

        [Fact]
        public void Reutech_BuildsPointsAroundTheReferencePoint()
        {
            // Columns are E, N and RL for position, then the value columns; the second row's 'bad'
            // cell checks an unreadable value.
            string path = Write("reutech.csv",
                "E[m],N[m],RL[m],Rel.Range[mm],Avg.Vel[mm/h]\n" +
                "100,200,10,1.5,0.1\n" +
                "101,201,11,bad,0.2\n");

            // ReutechDataPointImporter: preload, then the chosen column's values, then the builder.
            var reader = new ReutechReader();
            // PreloadFile reads the positions; GetPropertyValues then reads the named column, one
            // value per row.
            reader.PreloadFile(path);
            List<double> values = reader.GetPropertyValues(path, ReutechReader.RELATIVE_RANGE_COLUMN_NAME);
            // The reference point (100, 200) is subtracted from X and Y, so (101, 201) becomes (1,
            // 1); Z stays the RL value and W is the column value, with 'bad' read as 0.
            List<Point4D> points = new DataSensorPointCloudBuilder(MetricUnits()).Build(reader.GeometryPoints, null, values, new Point2D(100, 200));

            // An unreadable cell reads as 0.
            Assert.Equal(new[] { new Point4D(0, 0, 10, 1.5), new Point4D(1, 1, 11, 0) }, points);
        }

        [Fact]
        public void Reutech_ColumnMissingFromTheFileIsReported()
        {
            // The file has no average-velocity column, so asking for it throws with the message
            // checked below.
            string path = Write("reutech-columns.csv", "E[m],N[m],RL[m],Rel.Range[mm]\n100,200,10,1.5\n");
            var reader = new ReutechReader();
            reader.PreloadFile(path);

            var error = Assert.Throws<ArgumentException>(() => reader.GetPropertyValues(path, ReutechReader.AVERAGE_VELOCITY_COLUMN_NAME));
            Assert.Equal("Column not found.", error.Message);
        }

        [Fact]
        public void ThreeVGeomatics_BlankDisplacementFallsBackToTheEarlierDate()
        {
            // Date columns follow the fixed ones; point 2 has no value on 5 February.
            string path = Write("3v.csv",
                "id,local_X,local_Y,elevation_meters,displacement_mm,20210105a,20210205a\n" +
                "1,100,200,10,x,1.5,2.5\n" +
                "2,110,210,11,x,3.5,\n");

            // _3vGeomaticsDataPointImporter: preload, the dates for the window, then the values of the
            // chosen end date through the builder.
            var reader = new _3vGeomaticsReader();
            reader.PreloadFile(path);
            // For 5 February point 1 gives 2.5 and point 2, blank on that date, falls back to 3.5
            // from 5 January.
            List<double> values = reader.GetValues(path, new DateTime(2021, 2, 5));
            List<Point4D> points = new DataSensorPointCloudBuilder(MetricUnits()).Build(reader.GeometryPoints, null, values, new Point2D(100, 200));

            Assert.Equal(new[] { new DateTime(2021, 1, 5), new DateTime(2021, 2, 5) }, reader.AllDates);
            // The header of the displacement column is kept as read from the file.
            Assert.Equal("displacement_mm", reader.DisplacementColumnText);
            Assert.Equal(new[] { new Point4D(0, 0, 10, 2.5), new Point4D(10, 10, 11, 3.5) }, points);
        }

        [Fact]
        public void ThreeVGeomatics_DateNotInTheFileGivesNoPointCloud()
        {
            string path = Write("3v-dates.csv",
                "id,local_X,local_Y,elevation_meters,20210105a\n1,100,200,10,1.5\n");
            var reader = new _3vGeomaticsReader();
            reader.PreloadFile(path);

            // A date with no column gives an empty list, and the builder returns null for it.
            List<double> values = reader.GetValues(path, new DateTime(2021, 3, 5));

            Assert.Empty(values);
            // The importer reports "Cannot make the 3vGeomatics Point Cloud data." on null.
            Assert.Null(new DataSensorPointCloudBuilder(MetricUnits()).Build(reader.GeometryPoints, null, values, new Point2D(0, 0)));
        }

        [Fact]
        public void MilarexCsv_ReadsXyzAndValueColumnsAndSkipsRowsThatAreNotNumbers()
        {
            string path = Write("milarex.csv",
                "X,Y,Z,Velocity (mm/day)\n" +
                "1,2,3,0.5\n" +
                "4,five,6,0.7\n" +
                "7,8,9,1.5\n");

            // ImportSensorDataViewModel.CollectSensorDataPoints: the whole file, X, Y, Z and the value
            // column assigned as the column dialog left them.
            var reader = new ReadCSVDataAsPoint4D(path, 100, int.MaxValue);
            // Columns 0 to 3 go to X, Y, Z and W in that order.
            reader.SetDelimiters(',');
            reader.AssignColumnToX(0);
            reader.AssignColumnToY(1);
            reader.AssignColumnToZ(2);
            reader.AssignColumnToW(3);
            var points = new List<PointXYZW>();

            // The header row and the row with 'five' in its Y column give no point, so only the
            // first and third data rows remain.
            Assert.True(reader.GetDataFromFile(points));
            Assert.Equal(new[] { "1 2 3 0.5", "7 8 9 1.5" }, points.Select(p => $"{p.X} {p.Y} {p.Z} {p.W}"));
        }
    }
}
