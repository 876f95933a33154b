/*
 * Makes a triangle mesh's winding consistent and picks one overall orientation: triangles are
 * copied and oriented, then a winding-number test at a point above the mesh decides whether to
 * flip them all.
 */
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using IGLUtil;
using System;
using System.Linq;
using System.Text;

namespace LORRAVIA.Terrain
{
    public static class SurfaceUtility
    {
        /// <summary>
        /// Point at the vertex average in X and Y, z_offset above the highest vertex; vertices
        /// (0,0,0), (2,0,1), (1,3,0) give (1,1,2).
        /// </summary>
        public static Point3D GenerateQueryPoint(Mesh mesh, double z_offset = 1)
        {
            if (mesh?.Vertices == null || !mesh.Vertices.Any())
                return null;

            return new Point3D(mesh.Vertices.Average(point => point.X), mesh.Vertices.Average(point => point.Y),
                mesh.Vertices.Max(point => point.Z) + z_offset);
        }
        public static bool CheckAndRepairTriangleConsistencyByWindingNumber(Mesh mesh, out Mesh processed)
        {
            processed = null;

            // Copies the triangles so orienting never alters the input mesh.
            var trisOrig = mesh?.Triangles?.Select(triangle => new IndexTriangle(triangle.V1, triangle.V2, triangle.V3)).ToArray();
            if (trisOrig == null || !trisOrig.Any())
                return false;

            EntityOperators.MeshUtility.OrientTriangles(trisOrig);
            // Orientation left some flips, so this fails with processed still null.
            if (EntityOperators.MeshUtility.AnyFlip(trisOrig))
                return false;

            processed = new Mesh(mesh.Vertices, trisOrig);

            var queryPt = SurfaceUtility.GenerateQueryPoint(processed);
            if (queryPt == null)
                return false;

            // From here on a failure returns false with processed already set.
            if (!processed.Convert<FastWindingNumber>(out FastWindingNumber solver) ||
                !solver.Run(new[] { queryPt }))
                return false;

            // A positive winding number at the point flips every triangle in place.
            if (solver.WindingNumbers.All(winding_number => winding_number > 0))
                EntityOperators.MeshUtility.FlipNormal(processed.Triangles);

            return true;
        }
    }
}
