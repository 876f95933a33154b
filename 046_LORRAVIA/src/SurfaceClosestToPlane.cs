/*
 * Picks where a patch search on a triangulated surface starts and which triangles it may join,
 * using a plane. The start is the triangle whose vertex average lies at the smallest non-negative
 * distance from the plane. Only triangles whose normal has a dot product with the plane's Z axis
 * below the tolerance become nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;

namespace LORRAVIA
{
    public class SurfaceClosestToPlane : TriangulatedSurfacePatchFinder
    {
        /// <summary>
        /// Exclusive upper bound on the dot product of a triangle normal with the plane's Z axis;
        /// the default -0.001 admits only normals pointing against that axis.
        /// </summary>
        protected readonly double _dotProductTolerance;

        protected readonly Plane _plane;

        public SurfaceClosestToPlane(IList<IndexTriangle> triangles, IList<Point3D> points, Plane plane,
            double tol = -0.001) : base(triangles, points)
        {
            _dotProductTolerance = tol;
            // A null plane falls back to a default Plane, so _plane is never null afterwards.
            _plane = plane ?? new Plane();
        }

        protected override bool findStartingTriangleIndex(out int triangle_index)
        {
            triangle_index = -1;
            if (!Triangles.Any() || !Points.Any() || _plane.AxisZ.IsZero)
            {
                Log = @"Make sure the data are valid for Triangles Points _plane";
                return false;
            }

            // Triangles with no vertex average, or lying on the negative side of the plane, score
            // double.MaxValue so they cannot be picked; scores 2.5, -1, 0.4 become 2.5, MaxValue,
            // 0.4, and index 2 wins.
            var distances = Triangles.Select((triangle,
                index) =>
            {
                var average = CustomVector.Average(MeshUtility.Vert.GetPoints(triangle, Points, false)?.WhereInstanced());
                if (average == null)
                    return double.MaxValue;

                var value = _plane.DistanceTo(average);
                return value < 0 ? double.MaxValue : value;
            });

            if (!distances.Any(distance => distance < double.MaxValue))
            {
                Log = @"No valid triangle to start with";
                return false;
            }

            // Success also requires IsValidIndex to accept the lowest score's index.
            triangle_index = IEnumerableExtension.IndexOfMin(distances);
            return Triangles.IsValidIndex(triangle_index);
        }

        protected override bool defineConnectivity(out IList<int> nodes, out IList<(int, int)> edges)
        {
            edges = null;
            // A triangle becomes a node only if its normal can be computed and passes the
            // tolerance test; connections are built over these nodes alone.
            nodes = Enumerable.Range(0, Triangles.Count).Where(triangle_index =>
            {
                var invalid_len = Geometer.GetNormal(Triangles[triangle_index], Points, out var normal) &&
                                  Vector3D.Dot(normal, _plane.AxisZ) < _dotProductTolerance;
                return invalid_len;
            }).ToList();

            EntityOperators.Map.KeyedList<(int, int), int> connections = default;
            return MeshUtility.Tri.TriangleConnections(Triangles, ref connections, ref edges, nodes);
        }

        /// <summary>
        /// Applies to one triangle the same normal test used as the node filter in
        /// defineConnectivity.
        /// </summary>
        bool acq(int triangle_index)
        {
            var invalid_len = Geometer.GetNormal(Triangles[triangle_index], Points, out var normal) &&
                              Vector3D.Dot(normal, _plane.AxisZ) < _dotProductTolerance;
            return invalid_len;
        }
    }
}
