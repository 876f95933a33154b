/*
 * Writes small shapefiles with NetTopologySuite into a temporary folder and reads them back
 * through the suite's Reader and DbfFileReader. A polyline file checks that each shape becomes one
 * path with its Z values kept. Point files check the point-cloud path: the shapes give X and Y,
 * the .dbf table gives heights and either a per-date deformation or a chosen property column, and
 * ModelMaker combines them around a reference point. A polyline file given to the point-cloud
 * reader checks that it is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.IO.Shapefiles;
using LORRAVIA.IO.Shapefiles.TreAltamira;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using Xunit;
using LatLongModelMaker = LORRAVIA.IO.Shapefiles.TreAltamira.LatLongModelMaker;
using ModelMaker = LORRAVIA.IO.Shapefiles.TreAltamira.ModelMaker;

namespace Tests.Import
{
    using Units = LORRAVIA.Units;

    /// <summary>
    /// Shapefiles written here with NetTopologySuite and read through the suite's shapefile reader
    /// (over the MapTools and FastDBF stand-ins), as the geometry import and the Tre Altamira
    /// survey-data import use it.
    /// </summary>
    public class ShapefileImportTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes with everything in it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "shapefile-import-" + Guid.NewGuid().ToString("N"));
        private readonly GeometryFactory _factory = new GeometryFactory();

        public ShapefileImportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string WritePolylines(string name)
        {
            string path = Path.Combine(_dir, name);
            // A ZM polyline keeps a Z per vertex; the Z values 1, 2 and 3 written here come back
            // as the Z of each Point3D.
            var options = new ShapefileWriterOptions(ShapeType.PolyLineZM);
            // The ID field gives each shape a table row; its values are not checked.
            var id = options.AddNumericInt32Field("ID");
            using (var writer = Shapefile.OpenWrite(path, options))
            {
                // Three vertices for the first shape and two for the second, the counts the import
                // test asserts.
                writer.Geometry = _factory.CreateLineString(new Coordinate[] { new CoordinateZ(0, 0, 1), new CoordinateZ(1, 0, 2), new CoordinateZ(1, 1, 3) });
                id.Value = 1;
                writer.Write();
                writer.Geometry = _factory.CreateLineString(new Coordinate[] { new CoordinateZ(5, 5, 0), new CoordinateZ(6, 5, 0) });
                id.Value = 2;
                writer.Write();
            }
            return path;
        }

        /// <summary>
        /// A Tre Altamira style point file: one point per target, with its height, velocity and one
        /// deformation column per date (D plus yyyyMMdd) in the table.
        /// </summary>
        private string WriteTreAltamiraPoints()
        {
            string path = Path.Combine(_dir, "altamira.shp");
            // The points carry M = 0 and no Z; the Z of the point cloud comes from the HEIGHT
            // column instead.
            var options = new ShapefileWriterOptions(ShapeType.PointM);
            var code = options.AddCharacterField("CODE", 10);
            var height = options.AddNumericDoubleField("HEIGHT");
            var velocity = options.AddNumericDoubleField("VEL");
            // Each date is a column named D plus yyyyMMdd, giving 1 January and 1 February 2021 as
            // the begin and end dates the test expects.
            var january = options.AddNumericDoubleField("D20210101");
            var february = options.AddNumericDoubleField("D20210201");
            using (var writer = Shapefile.OpenWrite(path, options))
            {
                writer.Geometry = _factory.CreatePoint(new CoordinateM(500, 600, 0));
                code.Value = "A";
                height.Value = 10.0;
                velocity.Value = 1.5;
                january.Value = 0.0;
                february.Value = -2.5;
                writer.Write();
                writer.Geometry = _factory.CreatePoint(new CoordinateM(510, 620, 0));
                code.Value = "B";
                height.Value = 12.0;
                velocity.Value = 2.5;
                january.Value = 0.0;
                february.Value = -3.5;
                writer.Write();
            }
            return path;
        }

        [Fact]
        public void PolylineZFile_IsImportedAsOnePathPerShape()
        {
            string path = WritePolylines("lines.shp");

            // GeometryImporter reads a .shp through Reader.LoadEntities.
            List<Entity> entities = Reader.LoadEntities(path);

            Assert.Equal(2, entities.Count);
            var first = Assert.IsType<LinearPath>(entities[0]);
            Assert.Equal(new[] { new Point3D(0, 0, 1), new Point3D(1, 0, 2), new Point3D(1, 1, 3) }, first.Vertices);
            Assert.Equal(2, ((LinearPath)entities[1]).Vertices.Length);
        }

        [Fact]
        public void TreAltamira_PointsAndTableMakeThePointCloudOfTheChosenDate()
        {
            string path = WriteTreAltamiraPoints();

            // TreAltamiraDatapointImporter.LoadFileIntoBuffer, with "Deformation" chosen in the window
            // up to the last date and the first point as the reference point.
            List<Point4D> geometry = Reader.LoadPointCloud(path, out Point4D min, out Point4D max);
            // The attribute table sits beside the .shp under the same name with a .dbf extension.
            var table = new DbfFileReader(Path.ChangeExtension(path, ".dbf"));
            // With X and Y between 500 and 620, the bounds are not taken as latitude and
            // longitude.
            Assert.False(LatLongModelMaker.IsModelInLatLong(min, max));
            Assert.Equal(new DateTime(2021, 1, 1), table.GetBeginDate());
            Assert.Equal(new DateTime(2021, 2, 1), table.GetEndDate());
            // Only VEL is offered as a property: CODE, HEIGHT and the date columns are left out of
            // the list.
            Assert.Equal(new[] { "VEL" }, table.GetProperties());
            List<double> deformations = table.GetDeformationsByDate(table.GetEndDate());
            var units = new Units { Unit_System = Units.UnitSystem.LORRAVIA_METRIC_KPA };
            // The reference point (500, 600) is subtracted from X and Y, so point B at (510, 620)
            // becomes (10, 20); Z is its height 12 and W its end-date deformation -3.5.
            List<Point4D> cloud = ModelMaker.MakePointCloud(geometry, table.Heights, deformations, new Point2D(500, 600), units);
            // The table is closed once its heights and values have been read.
            table.CloseFile();

            // X and Y around the reference point, Z from the table's heights, W the deformation.
            Assert.Equal(new[] { new Point4D(0, 0, 10, -2.5), new Point4D(10, 20, 12, -3.5) }, cloud);
        }

        [Fact]
        public void TreAltamira_TableWithoutDatesGivesTheChosenPropertyColumn()
        {
            string path = Path.Combine(_dir, "nodates.shp");
            var options = new ShapefileWriterOptions(ShapeType.PointM);
            var code = options.AddCharacterField("CODE", 10);
            var height = options.AddNumericDoubleField("HEIGHT");
            var velocity = options.AddNumericDoubleField("VEL");
            using (var writer = Shapefile.OpenWrite(path, options))
            {
                writer.Geometry = _factory.CreatePoint(new CoordinateM(500, 600, 0));
                code.Value = "A";
                height.Value = 10.0;
                velocity.Value = 1.5;
                writer.Write();
            }

            // TreAltamiraDatapointImporter.LoadFileIntoBuffer with "VEL" chosen in the window.
            var table = new DbfFileReader(Path.ChangeExtension(path, ".dbf"));
            // One value per row, in row order, for the named column.
            List<double> values = table.GetValuesByPropertyName("VEL");
            table.CloseFile();

            // A table with no D-plus-date columns reports no dates, so the chosen property column
            // is read instead.
            Assert.False(table.HasDates());
            Assert.Equal(new[] { 1.5 }, values);
        }

        [Fact]
        public void TreAltamira_FileThatIsNotPointsIsRefused()
        {
            // A polyline file, so the point-cloud reader should return null rather than points.
            string path = WritePolylines("not-points.shp");

            // The importer then reports "Cannot load the .shp file.".
            Assert.Null(Reader.LoadPointCloud(path, out _, out _));
        }
    }
}
