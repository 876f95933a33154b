using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Xunit;
using Point = devDept.Eyeshot.Entities.Point;

namespace Tests.Persistence
{
    /// <summary>
    /// The serial hierarchical document (002) and its objects (SerialHierarchicalObjectElement,
    /// 046) as the geometry object file (.rsgeomobj) uses them: GeometryExporter writes the
    /// entities through EyeshotBinWriter, GeometryImporter reads them back through
    /// EyeshotBinReader. Both go through a stream here: their file entry points open the file
    /// with AlphaFS (Win32 only) and WriteFile also needs PresentationFramework, neither of which
    /// runs under Mono.
    /// </summary>
    public class GeometryObjectFileTests
    {
        private const string ROOT_LABEL = "ROCSCI_GEOM_OBJ_ROOT";

        /// <summary>
        /// GeometryExporter.WriteFile's .rsgeomobj branch over a stream; an older writer did not
        /// record its version.
        /// </summary>
        private static byte[] Export(Entity[] entities, bool recordWriterVersion = true)
        {
            var doc = new SerialHierarchicalDocumentWithMetadata();
            doc.addVersionMetadata("ROCSCI_GEOM_OBJ_FILE_VERSION", 1.001, "F3");
            if (recordWriterVersion)
                doc.addVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL", 1.005, "F3");
            var stream = new MemoryStream();
            SerialHierarchicalObjectElement root = doc.beginSave(stream, ROOT_LABEL, out _);
            new EyeshotBinWriter(doc, root, null).WriteElements(entities);
            doc.endSave(true);
            return stream.ToArray();
        }

        private static byte[] Export(params Entity[] entities)
        {
            return Export(entities, true);
        }

        /// <summary>
        /// GeometryImporter's hierarchical path.
        /// </summary>
        private static Entity[] Import(byte[] file, out SerialHierarchicalDocumentWithMetadata serial, out IReadOnlyCollection<string> messages)
        {
            serial = new SerialHierarchicalDocumentWithMetadata();
            SerialHierarchicalObjectElement root = serial.beginLoad(new MemoryStream(file), ROOT_LABEL, out string log);
            Assert.True(root != null, log);
            var reader = new EyeshotBinReader(serial, root);
            Entity[] entities = reader.LoadElements();
            serial.endLoad(false);
            messages = reader.LogMessages;
            return entities;
        }

        private static void AssertSamePoint(Point3D expected, Point3D actual)
        {
            Assert.Equal(expected.X, actual.X);
            Assert.Equal(expected.Y, actual.Y);
            Assert.Equal(expected.Z, actual.Z);
        }

        [Fact]
        public void ExportedGeometry_ReadsBack()
        {
            var line = new Line(new Point3D(1, 2, 3), new Point3D(4, 5, 6)) { Color = Color.FromArgb(255, 10, 20, 30), ColorMethod = colorMethodType.byEntity };
            var path = new LinearPath(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0.5)) { MaterialName = "Rock" };
            var point = new Point(7, 8, 9);

            Entity[] read = Import(Export(line, path, point), out var serial, out var messages);

            Assert.Equal(1.001, serial.getVersionMetadata("ROCSCI_GEOM_OBJ_FILE_VERSION"));
            Assert.Empty(messages);
            Assert.Equal(3, read.Length);
            var readLine = Assert.IsType<Line>(read[0]);
            AssertSamePoint(line.StartPoint, readLine.StartPoint);
            AssertSamePoint(line.EndPoint, readLine.EndPoint);
            Assert.Equal(line.Color.ToArgb(), readLine.Color.ToArgb());
            Assert.Equal(colorMethodType.byEntity, readLine.ColorMethod);
            var readPath = Assert.IsType<LinearPath>(read[1]);
            Assert.Equal(3, readPath.Vertices.Length);
            AssertSamePoint(path.Vertices[2], readPath.Vertices[2]);
            Assert.Equal("Rock", readPath.MaterialName);
            AssertSamePoint(point.Position, Assert.IsType<Point>(read[2]).Position);
        }

        /// <summary>
        /// A composite curve holds its curves as objects nested in its own object; the reader takes
        /// them through the element list and then the composite's own data, and the entity after it
        /// must still read from its own object.
        /// </summary>
        [Fact]
        public void NestedCurves_ReadBack_AndTheNextEntityStaysInPlace()
        {
            var composite = new CompositeCurve(
                new Line(new Point3D(0, 0, 0), new Point3D(2, 0, 0)),
                new Line(new Point3D(2, 0, 0), new Point3D(2, 3, 0)))
            { Color = Color.FromArgb(255, 200, 100, 50), ColorMethod = colorMethodType.byEntity };
            var after = new Line(new Point3D(9, 9, 9), new Point3D(10, 9, 9));

            Entity[] read = Import(Export(composite, after), out _, out _);

            var readComposite = Assert.IsType<CompositeCurve>(read[0]);
            Assert.Equal(2, readComposite.CurveList.Count);
            AssertSamePoint(new Point3D(2, 3, 0), ((Line)readComposite.CurveList[1]).EndPoint);
            Assert.Equal(composite.Color.ToArgb(), readComposite.Color.ToArgb());
            var readAfter = Assert.IsType<Line>(read[1]);
            AssertSamePoint(after.StartPoint, readAfter.StartPoint);
            AssertSamePoint(after.EndPoint, readAfter.EndPoint);
        }

        /// <summary>
        /// An entity the reader does not take (an ellipse from a writer without a version) is left
        /// unread and reported; the next entity is read from its own object.
        /// </summary>
        [Fact]
        public void EntityLeftUnread_IsSkipped_AndReported()
        {
            byte[] file = Export(new Entity[]
            {
                new Ellipse(Plane.XY, new Point3D(1, 1, 0), 3, 2),
                new Line(new Point3D(1, 2, 3), new Point3D(4, 5, 6))
            }, recordWriterVersion: false);

            Entity[] read = Import(file, out _, out var messages);

            Assert.Null(read[0]);
            AssertSamePoint(new Point3D(4, 5, 6), Assert.IsType<Line>(read[1]).EndPoint);
            Assert.Contains("This file contains incorrectly saved ellipses.", messages);
        }

        /// <summary>
        /// The element count holds every entity given, but nothing is written for a null one: the
        /// reader runs out of objects and says so.
        /// </summary>
        [Fact]
        public void FewerObjectsThanCounted_LeavesANullSlot_AndIsReported()
        {
            Entity[] read = Import(Export(new Point(1, 1, 1), null, new Point(2, 2, 2)), out _, out var messages);

            Assert.Equal(3, read.Length);
            AssertSamePoint(new Point3D(2, 2, 2), Assert.IsType<Point>(read[1]).Position);
            Assert.Null(read[2]);
            Assert.Contains("Some geometry has not been saved correctly.", messages);
        }

        /// <summary>
        /// A cut-off file does not load: beginLoad gives no root and says why, and GeometryImporter
        /// then tries the legacy layout.
        /// </summary>
        [Fact]
        public void TruncatedFile_GivesNoRoot_AndALog()
        {
            byte[] file = Export(new LinearPath(Enumerable.Range(0, 50).Select(i => new Point3D(i, i, i)).ToArray()));
            var stream = new MemoryStream(file.Take(file.Length / 2).ToArray());

            var serial = new SerialHierarchicalDocumentWithMetadata();
            SerialHierarchicalObjectElement root = serial.beginLoad(stream, ROOT_LABEL, out string log);

            Assert.Null(root);
            Assert.False(string.IsNullOrEmpty(log));
            // The failed load closed the stream.
            Assert.False(stream.CanRead);
        }

        /// <summary>
        /// A file that is not a serial hierarchical document (the legacy layout starts with a
        /// version double) gives no root either; GeometryImporter then reads it as legacy.
        /// </summary>
        [Fact]
        public void FileOfAnotherFormat_GivesNoRoot()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(1.0);
                writer.Write(0);
            }

            var serial = new SerialHierarchicalDocumentWithMetadata();

            Assert.Null(serial.beginLoad(new MemoryStream(stream.ToArray()), ROOT_LABEL, out _));
        }
    }
}
