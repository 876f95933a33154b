// Stand-in for PLYIOInterop.PLYWriter (native PLY writer wrapper, not in this source): writes a
// triangle mesh as an ASCII PLY file.
using System.Globalization;
using System.IO;

namespace PLYIOInterop
{
    public class PLYWriter
    {
        /// <summary>
        /// Writes the vertices (x, y, z triples) and triangles (vertex index triples) to the file;
        /// false when the file cannot be written.
        /// </summary>
        public bool write_ply(string path, double[] vertices, int[] triangles, int vertexCount, int triangleCount)
        {
            try
            {
                using (var w = new StreamWriter(path))
                {
                    w.NewLine = "\n";
                    w.WriteLine("ply");
                    w.WriteLine("format ascii 1.0");
                    w.WriteLine("element vertex " + vertexCount);
                    w.WriteLine("property double x");
                    w.WriteLine("property double y");
                    w.WriteLine("property double z");
                    w.WriteLine("element face " + triangleCount);
                    w.WriteLine("property list uchar int vertex_indices");
                    w.WriteLine("end_header");
                    for (int i = 0; i < vertexCount; i++)
                        w.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", vertices[3 * i], vertices[3 * i + 1], vertices[3 * i + 2]));
                    for (int i = 0; i < triangleCount; i++)
                        w.WriteLine("3 " + triangles[3 * i] + " " + triangles[3 * i + 1] + " " + triangles[3 * i + 2]);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
