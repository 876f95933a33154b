using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Import
{
    /// <summary>
    /// A DXF file read by the geometry importer (032 GeometryImporter), whose raw-entity reading
    /// hands .dxf to the ReadAutodesk translator and takes its entities and layer table; the
    /// rest of ImportGeometryOrCancel shows a WPF message box, which does not load under Mono.
    /// </summary>
    public class DxfImportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dxf-import-" + Guid.NewGuid().ToString("N"));

        public DxfImportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>The file of the group code and value pairs.</summary>
        private string WriteDxf(params object[] pairs)
        {
            string path = Path.Combine(_dir, "drawing.dxf");
            var lines = new List<string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                lines.Add(pairs[i].ToString().PadLeft(3));
                lines.Add(Convert.ToString(pairs[i + 1], System.Globalization.CultureInfo.InvariantCulture));
            }
            File.WriteAllLines(path, lines);
            return path;
        }

        private static void GetRawEntitiesLayers(string file, out List<Entity> entities, out LayerKeyedCollection layers)
        {
            MethodInfo read = typeof(GeometryImporter).GetMethod("GetRawEntitiesLayers", BindingFlags.Instance | BindingFlags.NonPublic);
            var args = new object[] { file, null, null };
            read.Invoke(new GeometryImporter(), args);
            entities = (List<Entity>)args[1];
            layers = (LayerKeyedCollection)args[2];
        }

        [Fact]
        public void DxfEntities_AreReadOnTheirLayers_AndAMalformedOneIsSkipped()
        {
            string file = WriteDxf(
                0, "SECTION", 2, "HEADER", 9, "$ACADVER", 1, "AC1009", 0, "ENDSEC",
                0, "SECTION", 2, "TABLES", 0, "TABLE", 2, "LAYER", 70, 1,
                0, "LAYER", 2, "Faces", 70, 0, 62, 3, 0, "ENDTAB", 0, "ENDSEC",
                0, "SECTION", 2, "BLOCKS",
                0, "BLOCK", 8, "0", 2, "B", 0, "LINE", 8, "0", 10, 0, 20, 0, 30, 0, 11, 9, 21, 9, 31, 9, 0, "ENDBLK",
                0, "ENDSEC",
                0, "SECTION", 2, "ENTITIES",
                // A triangle (the fourth corner repeats the third) and a quad.
                0, "3DFACE", 8, "Faces", 10, 0, 20, 0, 30, 1, 11, 1, 21, 0, 31, 1, 12, 0, 22, 1, 32, 1, 13, 0, 23, 1, 33, 1,
                0, "3DFACE", 8, "Faces", 10, 0, 20, 0, 30, 2, 11, 1, 21, 0, 31, 2, 12, 1, 22, 1, 32, 2, 13, 0, 23, 1, 33, 2,
                0, "LINE", 8, "Lines", 10, 0, 20, 0, 30, 0, 11, 3, 21, 4, 31, 5,
                // The malformed line: its start X is no number.
                0, "LINE", 8, "Lines", 10, "1,5", 20, 0, 30, 0, 11, 3, 21, 4, 31, 5,
                0, "POINT", 8, "Survey", 10, 7, 20, 8, 30, 9,
                // A closed lightweight polyline at elevation 2 whose second segment is a half circle
                // (bulge 1) from (2, 0) to (2, 2).
                0, "LWPOLYLINE", 8, "Lines", 90, 3, 70, 1, 38, 2, 10, 0, 20, 0, 10, 2, 20, 0, 42, 1, 10, 2, 20, 2,
                // A 3D polyline.
                0, "POLYLINE", 8, "Lines", 66, 1, 70, 8,
                0, "VERTEX", 8, "Lines", 10, 0, 20, 0, 30, 0, 70, 32,
                0, "VERTEX", 8, "Lines", 10, 1, 20, 1, 30, 1, 70, 32,
                0, "SEQEND", 8, "Lines",
                // A polyface mesh: four vertices, one quad face and one triangle face.
                0, "POLYLINE", 8, "Faces", 66, 1, 70, 64, 71, 4, 72, 2,
                0, "VERTEX", 8, "Faces", 10, 0, 20, 0, 30, 5, 70, 192,
                0, "VERTEX", 8, "Faces", 10, 1, 20, 0, 30, 5, 70, 192,
                0, "VERTEX", 8, "Faces", 10, 1, 20, 1, 30, 5, 70, 192,
                0, "VERTEX", 8, "Faces", 10, 0, 20, 2, 30, 5, 70, 192,
                0, "VERTEX", 8, "Faces", 10, 0, 20, 0, 30, 0, 70, 128, 71, 1, 72, 2, 73, -3, 74, 4,
                0, "VERTEX", 8, "Faces", 10, 0, 20, 0, 30, 0, 70, 128, 71, 1, 72, 3, 73, 2,
                0, "SEQEND", 8, "Faces",
                0, "CIRCLE", 8, "Lines", 10, 0, 20, 0, 30, 0, 40, 1,
                0, "ENDSEC", 0, "EOF");

            GetRawEntitiesLayers(file, out List<Entity> entities, out LayerKeyedCollection layers);

            Assert.Equal(new[] { "Triangle", "Quad", "Line", "Point", "LinearPath", "LinearPath", "Mesh" }, entities.Select(e => e.GetType().Name));
            Assert.Equal(new[] { "Faces", "Faces", "Lines", "Survey", "Lines", "Lines", "Faces" }, entities.Select(e => e.LayerName));
            // The layer table's layer, then the layers the entities name.
            Assert.Equal(new[] { "Faces", "Lines", "Survey" }, layers.Select(l => l.Name));

            Assert.Equal(new[] { new Point3D(0, 0, 1), new Point3D(1, 0, 1), new Point3D(0, 1, 1) }, entities[0].Vertices);
            Assert.Equal(4, entities[1].Vertices.Length);
            var line = (Line)entities[2];
            Assert.Equal(new Point3D(3, 4, 5), line.EndPoint);
            Assert.Equal(new Point3D(7, 8, 9), entities[3].Vertices[0]);

            Point3D[] ring = entities[4].Vertices;
            Assert.Equal(new Point3D(0, 0, 2), ring.First());
            Assert.Equal(ring.First(), ring.Last());
            Assert.Contains(new Point3D(2, 0, 2), ring);
            // The half circle about (2, 1) bulges out to x = 3 on its counter-clockwise way up.
            Assert.Equal(3, ring.Max(p => p.X), 9);
            Assert.All(ring.Where(p => p.X > 2), p => Assert.Equal(1, Math.Sqrt((p.X - 2) * (p.X - 2) + (p.Y - 1) * (p.Y - 1)), 9));

            Assert.Equal(new[] { new Point3D(0, 0, 0), new Point3D(1, 1, 1) }, entities[5].Vertices);

            var mesh = (Mesh)entities[6];
            Assert.Equal(4, mesh.Vertices.Length);
            Assert.Equal(new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3), new IndexTriangle(0, 2, 1) }, mesh.Triangles);
        }
    }
}
