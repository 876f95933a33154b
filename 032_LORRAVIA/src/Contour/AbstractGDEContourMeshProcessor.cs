/*
 * Turns a triangle mesh into a contour mesh. ProcessContour checks its inputs, gets a new mesh
 * from the subclass and builds that mesh's edges. It then walks the triangles, letting the
 * optional verifier filter them and asking the subclass for one value per corner. Each triangle
 * whose values are all found is contoured with a normal oriented relative to the mesh centroid.
 * The contours are refreshed at the end unless a subclass has cleared _doUpdateContours.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;

namespace LORRAVIA.Contour
{
    public abstract class AbstractGDEContourMeshProcessor
    {
        /// <summary>
        /// Returns true when the triangle at this index in the triangles list should be contoured;
        /// false makes ProcessContour skip it.
        /// </summary>
        public delegate bool ContourableVerification(int triangle_index);

        protected ContourableVerification _verifier = null;
        public ContourableVerification ContourableVerifier { set { _verifier = value; } }

        protected abstract LORRAVIAContourMesh createMesh(CADProjectViewContext view_context);

        protected const int VALUES_COUNT = 3;

        public LORRAVIAContourMesh ProcessContour(CADProjectViewContext view_context, ContourRange range, List<IndexTriangle> triangles, List<Point3D> points, Point3D mesh_centroid)
        {
            // verify inputs
            VerifyInputs(view_context, range, triangles, points, mesh_centroid);

            // create mesh
            LORRAVIAContourMesh mesh = createMesh(view_context);

            // generate mesh edges
            mesh.GenerateBetterMeshEdges(triangles, points, 5.0);

            // render this mesh
            for (int i = 0; i < triangles.Count; ++i)
            {
                // With no verifier the null-conditional call yields null, its negation stays null
                // and ?? turns it into false, so the triangle is kept; a verifier returning false
                // gives true here and skips it.
                if (!_verifier?.Invoke(i) ?? false)
                {
                    continue;
                }

                var tri = triangles[i];

                var points3 = new Point3D[VALUES_COUNT]
                {
                    points[tri.V1],
                    points[tri.V2],
                    points[tri.V3]
                };

                double[] values = GetTriangleValuesFromResults(tri, points3, out bool found_all_results);
                if (found_all_results)
                {
                    // draw contours for this triangle
                    Vector3D normal = LORRAVIAContourMesh.getTriangleNormal(points3, mesh_centroid);
                    mesh.contourTriangle(null, normal, points3, values, -1, range);
                }
            }

            if (_doUpdateContours)
                mesh.UpdateContours();
            return mesh;
        }

        protected bool _doUpdateContours = true;

        protected AbstractGDEContourMeshProcessor() { }

        /// <summary>
        /// Must return VALUES_COUNT values in the same order as triangle_points (V1, V2, V3);
        /// setting found_all_results to false drops the triangle from the contour.
        /// </summary>
        protected abstract double[] GetTriangleValuesFromResults(IndexTriangle triangle, Point3D[] triangle_points, out bool found_all_results);

        protected void VerifyInputs(CADProjectViewContext view_context, ContourRange range, List<IndexTriangle> triangles, List<Point3D> points, Point3D mesh_centroi)
        {
            if (view_context == null || range == null || triangles == null || points == null || mesh_centroi == null)
                throw new ArgumentNullException("Null arguments in ProcessContour().");
        }
    }
}
