/*
 * Writes mesh and point data out as text geometry files. ExportSTL writes an ASCII STL solid with
 * one facet per index triangle, and looks up each corner in the shared vertex list. ExportOBJ
 * writes every vertex as a "v" record, then one "l" record that joins them in list order. Both
 * write numbers with the invariant culture, so the output does not depend on the machine's locale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using devDept.Geometry;

using File = Alphaleonis.Win32.Filesystem.File;

namespace LORRAVIA
{
    public class GeometryImportExportModel
    {
        /// <summary>
        /// These four constants give a label, version number, root label and extension for an
        /// object file format; neither export method below uses them.
        /// </summary>
        public const String RALTEVIO_GEOM_OBJ_FILE_VERSION_LABEL = "RALTEVIO_GEOM_OBJ_FILE_VERSION";
        public const double RALTEVIO_GEOM_OBJ_FILE_VERSION = 1.001;
        public const String RALTEVIO_GEOM_OBJ_ROOT_LABEL = "RALTEVIO_GEOM_OBJ_ROOT";
        public const String RALTEVIO_GEOM_OBJECT_EXTENSION = "rsgeomobj";

        public static void ExportSTL(IReadOnlyList<devDept.Geometry.Point3D> vertices,
                                     IReadOnlyList<IndexTriangle> triangles, String name, String filePath)
        {
            // File here is the Alphaleonis filesystem class aliased above, not System.IO.File.
            using (StreamWriter sw = new StreamWriter(File.Create(filePath)))
            {
                sw.WriteLine("solid " + name);

                foreach (IndexTriangle triangle in triangles)
                {
                    // V1, V2 and V3 are indices into vertices, so every triangle must refer to
                    // positions inside that list or the indexer throws.
                    Point3D p1 = vertices[triangle.V1];
                    Point3D p2 = vertices[triangle.V2];
                    Point3D p3 = vertices[triangle.V3];

                    // The vector built from the triangle's three corners is normalized to unit
                    // length and written as the facet normal before the corner loop.
                    Vector3D normal = new Vector3D(p1, p2, p3);
                    normal.Normalize();
                    // Numbers use the invariant culture's ToString, so the decimal separator
                    // is always a dot whatever the machine's culture.
                    sw.WriteLine("\tfacet normal " + normal.X.ToString(CultureInfo.InvariantCulture) + " " + normal.Y.ToString(CultureInfo.InvariantCulture) + " " + normal.Z.ToString(CultureInfo.InvariantCulture));
                    sw.WriteLine("\t\touter loop");
                    sw.WriteLine("\t\t\tvertex " + p1.X.ToString(CultureInfo.InvariantCulture) + " " + p1.Y.ToString(CultureInfo.InvariantCulture) + " " + p1.Z.ToString(CultureInfo.InvariantCulture));
                    sw.WriteLine("\t\t\tvertex " + p2.X.ToString(CultureInfo.InvariantCulture) + " " + p2.Y.ToString(CultureInfo.InvariantCulture) + " " + p2.Z.ToString(CultureInfo.InvariantCulture));
                    sw.WriteLine("\t\t\tvertex " + p3.X.ToString(CultureInfo.InvariantCulture) + " " + p3.Y.ToString(CultureInfo.InvariantCulture) + " " + p3.Z.ToString(CultureInfo.InvariantCulture));
                    sw.WriteLine("\t\tendloop");
                    sw.WriteLine("\tendfacet");
                }
                // The closing line repeats the same name as the opening "solid" line.
                sw.WriteLine("endsolid " + name);
                sw.Flush();
                sw.Close();
            }
        }

        public static void ExportOBJ(IReadOnlyList<devDept.Geometry.Point3D> vertices, String name, String filePath)
        {
            using (StreamWriter sw = new StreamWriter(File.Create(filePath)))
            {
                foreach (Point3D p in vertices)
                {
                    sw.WriteLine("v " + p.X.ToString(CultureInfo.InvariantCulture) + " " + p.Y.ToString(CultureInfo.InvariantCulture) + " " + p.Z.ToString(CultureInfo.InvariantCulture));
                }
                // OBJ indices start at 1, hence i + 1: three vertices give "l 1 2 3", and an empty
                // list gives a bare "l".
                sw.Write("l");
                for (int i = 0; i < vertices.Count; ++i)
                {
                    sw.Write(" " + (i + 1).ToString());
                }
                sw.WriteLine();
                sw.Flush();
                sw.Close();
            }
        }
    }
}
