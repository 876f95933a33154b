// Stand-in for devDept.Eyeshot.Translators.ReadAutodesk (outside library not served by any registry): the DWG/DXF reader. A DXF
// file in its text form (pairs of lines: a group code, then its value) is read for the entities the suite's importers keep from it:
// 3DFACE (a Triangle when its last two corners are equal, else a Quad), LINE, POINT, LWPOLYLINE and POLYLINE (LinearPath, a bulge
// becoming points along its arc; a polyface or polygon mesh becoming a Mesh), each on its layer (group code 8), and the names of
// the layers of the LAYER table and of the entities. Only the ENTITIES section is read: blocks, colours and every other entity
// kind are not. An entity with a coordinate that is missing or no number, or a face that names no vertex of its mesh, is skipped
// and counted in Log. DWG files take a CAD kernel this stand-in does not have: they give no entities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{

    public class ReadAutodesk : ReadFileAsync
    {
        public enum hatchImportType
        {
            Associative,
            Exploded,
            Skip,
        }

        public ReadAutodesk(string fileName, string password = null, bool fixErrors = false, hatchImportType hatchImportMode = hatchImportType.Associative)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            Entities = new Entity[0];
            if (!string.Equals(Path.GetExtension(FileName), ".dxf", StringComparison.OrdinalIgnoreCase))
            {
                Log = "DWG files are not read by this stand-in; no entities were read.";
                return;
            }

            List<KeyValuePair<int, string>> pairs = ReadPairs();
            var entities = new List<Entity>();
            int skipped = 0;
            string section = null;
            for (int i = NextRecord(pairs, 0); i < pairs.Count;)
            {
                string name = pairs[i].Value;
                int end = NextRecord(pairs, i + 1);
                List<KeyValuePair<int, string>> record = pairs.GetRange(i + 1, end - i - 1);
                // A POLYLINE is followed by its VERTEX records up to a SEQEND.
                var vertices = new List<List<KeyValuePair<int, string>>>();
                while (name == "POLYLINE" && end < pairs.Count && pairs[end].Value == "VERTEX")
                {
                    int next = NextRecord(pairs, end + 1);
                    vertices.Add(pairs.GetRange(end + 1, next - end - 1));
                    end = next;
                }

                if (name == "SECTION")
                    section = Text(record, 2);
                else if (name == "LAYER" && section == "TABLES" && Text(record, 2) != null && !Layers.Contains(Text(record, 2)))
                    Layers.Add(new Layer(Text(record, 2)));
                else if (section == "ENTITIES" && new[] { "3DFACE", "LINE", "POINT", "LWPOLYLINE", "POLYLINE" }.Contains(name))
                {
                    Entity entity = ReadEntity(name, record, vertices);
                    if (entity == null)
                    {
                        skipped++;
                    }
                    else
                    {
                        entity.LayerName = Text(record, 8) ?? "0";
                        if (!Layers.Contains(entity.LayerName))
                            Layers.Add(new Layer(entity.LayerName));
                        entities.Add(entity);
                    }
                }
                i = end;
            }

            Entities = entities.ToArray();
            Result = true;
            Log = "Read " + Entities.Length + " entities from " + FileName + (skipped > 0 ? "; " + skipped + " malformed entities were skipped." : ".");
        }

        /// <summary>The group code and value pairs of the file; a pair whose code is no number is left out.</summary>
        private List<KeyValuePair<int, string>> ReadPairs()
        {
            var pairs = new List<KeyValuePair<int, string>>();
            using (var reader = new StreamReader(OpenStream()))
            {
                string code, value;
                while ((code = reader.ReadLine()) != null && (value = reader.ReadLine()) != null)
                {
                    if (int.TryParse(code.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int c))
                        pairs.Add(new KeyValuePair<int, string>(c, value.Trim()));
                }
            }
            return pairs;
        }

        /// <summary>The index of the next pair with group code 0 (which starts a record) from start on.</summary>
        private static int NextRecord(List<KeyValuePair<int, string>> pairs, int start)
        {
            while (start < pairs.Count && pairs[start].Key != 0)
                start++;
            return start;
        }

        private static string Text(List<KeyValuePair<int, string>> record, int code)
        {
            return record.Where(p => p.Key == code).Select(p => p.Value).FirstOrDefault();
        }

        /// <summary>The value of the first pair with the code as a number: the fallback when there is none, NaN when it is no number.</summary>
        private static double Number(List<KeyValuePair<int, string>> record, int code, double fallback)
        {
            string text = Text(record, code);
            return text == null ? fallback : Parse(text);
        }

        /// <summary>The text as a number; NaN when it is no number.</summary>
        private static double Parse(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN;
        }

        /// <summary>The point of the codes x, x + 10 and x + 20 (Z defaulting to z); null when X or Y is missing or one is no number.</summary>
        private static Point3D PointAt(List<KeyValuePair<int, string>> record, int x, double z = 0)
        {
            var p = new Point3D(Number(record, x, double.NaN), Number(record, x + 10, double.NaN), Number(record, x + 20, z));
            return double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsNaN(p.Z) ? null : p;
        }

        /// <summary>The entity of a record; null when it is malformed.</summary>
        private static Entity ReadEntity(string name, List<KeyValuePair<int, string>> record, List<List<KeyValuePair<int, string>>> vertices)
        {
            int flags = (int)Number(record, 70, 0);
            switch (name)
            {
                case "POINT":
                {
                    Point3D p = PointAt(record, 10);
                    return p == null ? null : new Point(p);
                }
                case "LINE":
                {
                    Point3D start = PointAt(record, 10), end = PointAt(record, 11);
                    return start == null || end == null ? null : new Line(start, end);
                }
                case "3DFACE":
                {
                    Point3D[] c = Enumerable.Range(10, 4).Select(code => PointAt(record, code)).ToArray();
                    if (c.Contains(null))
                        return null;
                    return c[3].Equals(c[2]) ? new Triangle(c[0], c[1], c[2]) : new Quad(c[0], c[1], c[2], c[3]);
                }
                case "LWPOLYLINE":
                {
                    // Each vertex is a 10 (X) then a 20 (Y), with an optional 42 (bulge); 38 is the elevation.
                    var points = new List<Point3D>();
                    var bulges = new List<double>();
                    double elevation = Number(record, 38, 0), x = double.NaN;
                    foreach (KeyValuePair<int, string> pair in record.Where(p => p.Key == 10 || p.Key == 20 || p.Key == 42))
                    {
                        if (pair.Key == 10)
                            x = Parse(pair.Value);
                        else if (pair.Key == 20)
                        {
                            points.Add(new Point3D(x, Parse(pair.Value), elevation));
                            bulges.Add(0);
                            x = double.NaN;
                        }
                        else if (bulges.Count > 0)
                            bulges[bulges.Count - 1] = Parse(pair.Value);
                    }
                    return PathThrough(points, bulges, (flags & 1) != 0);
                }
                default:
                    return Polyline(record, vertices, flags);
            }
        }

        /// <summary>
        /// A POLYLINE: with flag 64 a polyface mesh (its vertices flagged 64 and 128, its faces flagged 128 alone, naming up to
        /// four vertices by 1-based index in codes 71 to 74, a negative index marking a hidden edge); with flag 16 a polygon
        /// mesh of 71 by 72 vertices, closed in those directions by flags 1 and 32; otherwise a polyline through its vertices.
        /// </summary>
        private static Entity Polyline(List<KeyValuePair<int, string>> record, List<List<KeyValuePair<int, string>>> vertices, int flags)
        {
            double elevation = Number(record, 30, 0);
            var points = new List<Point3D>();
            var bulges = new List<double>();
            var triangles = new List<IndexTriangle>();
            foreach (List<KeyValuePair<int, string>> vertex in vertices)
            {
                int vertexFlags = (int)Number(vertex, 70, 0);
                // A spline frame control point (flag 16) is not on the polyline.
                if ((vertexFlags & 16) != 0)
                    continue;
                if ((flags & 64) != 0 && (vertexFlags & 192) == 128)
                {
                    int[] corners = Enumerable.Range(71, 4).Select(code => (int)Math.Abs(Number(vertex, code, 0)) - 1).Where(v => v != -1).ToArray();
                    if (corners.Length < 3 || corners.Any(v => v < 0 || v >= points.Count))
                        return null;
                    for (int k = 1; k + 1 < corners.Length; k++)
                        triangles.Add(new IndexTriangle(corners[0], corners[k], corners[k + 1]));
                    continue;
                }
                Point3D p = PointAt(vertex, 10, elevation);
                if (p == null)
                    return null;
                points.Add(p);
                bulges.Add(Number(vertex, 42, 0));
            }

            if ((flags & 64) != 0)
                return triangles.Count == 0 ? null : new Mesh(points, triangles);
            if ((flags & 16) != 0)
            {
                int m = (int)Number(record, 71, 0), n = (int)Number(record, 72, 0);
                if (m < 2 || n < 2 || points.Count != m * n)
                    return null;
                int rows = (flags & 1) != 0 ? m : m - 1, columns = (flags & 32) != 0 ? n : n - 1;
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        int a = i * n + j, b = (i + 1) % m * n + j, c = (i + 1) % m * n + (j + 1) % n, d = i * n + (j + 1) % n;
                        triangles.Add(new IndexTriangle(a, b, c));
                        triangles.Add(new IndexTriangle(a, c, d));
                    }
                }
                return new Mesh(points, triangles);
            }
            return PathThrough(points, bulges, (flags & 1) != 0);
        }

        /// <summary>
        /// The linear path through the points (back to the first when closed). A segment with a bulge (the tangent of a quarter
        /// of its arc's angle, positive counter-clockwise) runs along that arc, through a point every 7.5 degrees. Null when a
        /// value is no number or there are fewer than two points.
        /// </summary>
        private static LinearPath PathThrough(List<Point3D> points, List<double> bulges, bool closed)
        {
            if (points.Count < 2 || points.Any(p => double.IsNaN(p.X) || double.IsNaN(p.Y)) || bulges.Any(double.IsNaN))
                return null;
            var path = new List<Point3D>();
            int segments = closed ? points.Count : points.Count - 1;
            for (int i = 0; i < segments; i++)
            {
                Point3D p = points[i], q = points[(i + 1) % points.Count];
                path.Add(p);
                if (bulges[i] == 0)
                    continue;
                double angle = 4 * Math.Atan(bulges[i]), chord = p.DistanceTo(q);
                // The centre lies off the chord's midpoint, to its left for a counter-clockwise arc.
                double offset = chord / (2 * Math.Tan(angle / 2));
                double cx = (p.X + q.X) / 2 - (q.Y - p.Y) / chord * offset, cy = (p.Y + q.Y) / 2 + (q.X - p.X) / chord * offset;
                double radius = Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Y - cy) * (p.Y - cy)), start = Math.Atan2(p.Y - cy, p.X - cx);
                int steps = (int)Math.Ceiling(Math.Abs(angle) / (Math.PI / 24));
                for (int k = 1; k < steps; k++)
                    path.Add(new Point3D(cx + radius * Math.Cos(start + angle * k / steps), cy + radius * Math.Sin(start + angle * k / steps), p.Z));
            }
            path.Add(closed ? (Point3D)points[0].Clone() : points[points.Count - 1]);
            return new LinearPath(path);
        }
    }
}
