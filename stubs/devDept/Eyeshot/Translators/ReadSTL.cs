// Stand-in for devDept.Eyeshot.Translators.ReadSTL (outside library not served by any registry): the STL reader: reads ASCII and binary STL files into meshes (one per ASCII solid, one for a binary file), welding identical vertices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{

    public class ReadSTL : ReadFileAsync
    {
        public ReadSTL(string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            byte[] data;
            using (Stream stream = OpenStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }

            var meshes = new List<Mesh>();
            // A binary file is an 80-byte header, a triangle count and 50 bytes per triangle.
            if (data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length)
                meshes.Add(ReadBinary(data));
            else
                meshes.AddRange(ReadAscii(Encoding.ASCII.GetString(data)));

            Entities = meshes.ToArray();
            PutOnDefaultLayer();
        Result = true;
            Log = "Read " + Entities.Length + " mesh(es) from " + FileName + ".";
        }

        private static Mesh ReadBinary(byte[] data)
        {
            var builder = new MeshBuilder();
            uint count = BitConverter.ToUInt32(data, 80);
            for (int t = 0; t < count; t++)
            {
                int offset = 84 + 50 * t + 12;   // skips the facet normal
                var corners = new int[3];
                for (int c = 0; c < 3; c++, offset += 12)
                    corners[c] = builder.Vertex(BitConverter.ToSingle(data, offset), BitConverter.ToSingle(data, offset + 4), BitConverter.ToSingle(data, offset + 8));
                builder.Triangle(corners[0], corners[1], corners[2]);
            }
            return builder.ToMesh();
        }

        private static IEnumerable<Mesh> ReadAscii(string text)
        {
            MeshBuilder builder = null;
            var corners = new List<int>();
            foreach (string rawLine in text.Split('\n'))
            {
                string[] parts = rawLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                switch (parts[0].ToLowerInvariant())
                {
                    case "solid":
                        builder = new MeshBuilder();
                        break;
                    case "outer":
                        corners.Clear();
                        break;
                    case "vertex":
                        if (builder == null)
                            builder = new MeshBuilder();
                        corners.Add(builder.Vertex(Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
                        break;
                    case "endloop":
                        // A facet loop is a polygon: it is split into a fan of triangles.
                        for (int i = 1; i + 1 < corners.Count; i++)
                            builder.Triangle(corners[0], corners[i], corners[i + 1]);
                        break;
                    case "endsolid":
                        if (builder != null)
                            yield return builder.ToMesh();
                        builder = null;
                        break;
                }
            }
            if (builder != null)
                yield return builder.ToMesh();
        }

        private static double Parse(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Collects vertices (identical ones shared) and triangles.</summary>
        private sealed class MeshBuilder
        {
            private readonly Dictionary<(double, double, double), int> _index = new Dictionary<(double, double, double), int>();
            private readonly List<Point3D> _vertices = new List<Point3D>();
            private readonly List<IndexTriangle> _triangles = new List<IndexTriangle>();

            public int Vertex(double x, double y, double z)
            {
                if (!_index.TryGetValue((x, y, z), out int i))
                {
                    i = _vertices.Count;
                    _index.Add((x, y, z), i);
                    _vertices.Add(new Point3D(x, y, z));
                }
                return i;
            }

            public void Triangle(int a, int b, int c)
            {
                _triangles.Add(new IndexTriangle(a, b, c));
            }

            public Mesh ToMesh()
            {
                var mesh = new Mesh(_vertices, _triangles, Mesh.natureType.Plain);
                mesh.UpdateNormals();
                return mesh;
            }
        }
    }
}
