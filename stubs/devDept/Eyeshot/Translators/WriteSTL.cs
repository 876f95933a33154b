// Stand-in for devDept.Eyeshot.Translators.WriteSTL (outside library not served by any registry): the STL writer: writes the meshes among the entities as ASCII or binary STL facets (other entity kinds would need tessellation and are skipped).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{

    public class WriteSTL : WriteFileAsync
    {
        private readonly WriteParams _parameters;
        private readonly bool _ascii;

        public WriteSTL(WriteParams parameters, string fileName, bool ascii)
            : base(fileName)
        {
            _parameters = parameters;
            _ascii = ascii;
        }

        public override void DoWork()
        {
            Mesh[] meshes = _parameters.Entities.OfType<Mesh>().ToArray();
            int triangles = meshes.Sum(m => m.Triangles.Length);
            using (Stream stream = File.Create(FileName))
            {
                if (_ascii)
                {
                    using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                    {
                        string name = Path.GetFileNameWithoutExtension(FileName);
                        writer.WriteLine("solid " + name);
                        foreach (Mesh mesh in meshes)
                            foreach (IndexTriangle t in mesh.Triangles)
                            {
                                Point3D a = mesh.Vertices[t.V1], b = mesh.Vertices[t.V2], c = mesh.Vertices[t.V3];
                                double[] n = Normal(a, b, c);
                                writer.WriteLine("  facet normal " + F(n[0]) + " " + F(n[1]) + " " + F(n[2]));
                                writer.WriteLine("    outer loop");
                                foreach (Point3D p in new[] { a, b, c })
                                    writer.WriteLine("      vertex " + F(p.X) + " " + F(p.Y) + " " + F(p.Z));
                                writer.WriteLine("    endloop");
                                writer.WriteLine("  endfacet");
                            }
                        writer.WriteLine("endsolid " + name);
                    }
                }
                else
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        writer.Write(new byte[80]);
                        writer.Write((uint)triangles);
                        foreach (Mesh mesh in meshes)
                            foreach (IndexTriangle t in mesh.Triangles)
                            {
                                Point3D a = mesh.Vertices[t.V1], b = mesh.Vertices[t.V2], c = mesh.Vertices[t.V3];
                                foreach (double v in Normal(a, b, c))
                                    writer.Write((float)v);
                                foreach (Point3D p in new[] { a, b, c })
                                {
                                    writer.Write((float)p.X);
                                    writer.Write((float)p.Y);
                                    writer.Write((float)p.Z);
                                }
                                writer.Write((ushort)0);
                            }
                    }
                }
            }
            int skipped = _parameters.Entities.Length - meshes.Length;
            Log = "Wrote " + triangles + " facet(s) to " + FileName + (skipped > 0 ? "; skipped " + skipped + " entity(ies) that are not meshes." : ".");
        }

        /// <summary>The unit normal of the triangle abc (zero for a degenerate triangle).</summary>
        private static double[] Normal(Point3D a, Point3D b, Point3D c)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            double vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            double nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
            double length = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            return length > 0 ? new[] { nx / length, ny / length, nz / length } : new[] { 0.0, 0.0, 0.0 };
        }

        private static string F(double value)
        {
            return value.ToString("e6", CultureInfo.InvariantCulture);
        }
    }
}
