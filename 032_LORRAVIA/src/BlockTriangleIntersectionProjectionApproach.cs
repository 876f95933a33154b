/*
 * Cuts a triangle mesh into pieces by material. Every material block is tested against every
 * triangle of the target mesh, and each intersection with at least three points becomes a
 * fan-triangulated polygon. GetIntersectingPolygonsByMaterial groups those polygons by the block's
 * material name. BuildMeshFromPolygons then merges each group into one vertex and triangle list
 * for a single Mesh. TriangularPolygon uses PointsSorter to order the intersection points by angle
 * around their average before fanning them. The rotation vectors and edge list given to the
 * constructor go unchanged into every intersection call, and any exception is rethrown as a
 * BlockModelProjectionException carrying the original message.
 */
using BlockModel;
using devDept.Eyeshot.Entities;
using EyeshotExtensions;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Class implements Block-Triangle Intersectoin Projection Approach for Block-based Mesh Model projection.
    /// </summary>
    public class BlockTriangleIntersectionProjectionApproach : IBlockModelProjectionApproach
    {
        /// <summary>
        /// Receives the merged vertex list and a triangle list whose indices point into it; when
        /// set, its result replaces the plain Mesh built for each material.
        /// </summary>
        public delegate Mesh MeshBuildDelegate(List<Point3D> vertices, List<IndexTriangle> triangles);

        /// <summary>
        /// Passed as-is to BlockTriangleIntersection.GetIntersectedPoints for each block and
        /// triangle pair; nothing in this class reads or changes it otherwise.
        /// </summary>
        private readonly (Point3D, Point3D, Point3D) _bmRotationVectors;
        private readonly IReadOnlyList<(int i, int j)> _blockEdges;

        /// <summary>
        /// May be null, in which case BuildMeshFromPolygons falls back to constructing a plain
        /// Mesh.
        /// </summary>
        private MeshBuildDelegate _customMeshBuilder;

        /// <summary>
        /// Constructor accepts custom Mesh building delegate function, so custom mesh types can be produced during mesh projections.
        /// </summary>
        /// <param name="meshBuilder">Custom Mesh building delegate function.</param>
        public BlockTriangleIntersectionProjectionApproach((Point3D, Point3D, Point3D) bmRotationVectors, IReadOnlyList<(int i, int j)> edges, MeshBuildDelegate meshBuilder)
        {
            _bmRotationVectors = bmRotationVectors;
            _blockEdges = edges;

            _customMeshBuilder = meshBuilder;
        }

        /// <summary>
        /// Builds Mesh by Materials for projected triangle mesh model.
        /// </summary>
        /// <param name="bmFuncInfo">Block Model Material Function information</param>
        /// <param name="targetMesh">Projected Mesh model</param>
        /// <returns>Dictionary with Meshes by Material names</returns>
        public Dictionary<string, Mesh> BuildMeshByMaterials(BlockModelMaterialFunctionInformation bmFuncInfo, Mesh targetMesh)
        {
            Dictionary<string, Mesh> outputMeshByMaterial = new Dictionary<string, Mesh>();

            try
            {
                // Tests every block against every triangle, so the number of intersection calls is
                // the block count times the triangle count.
                var polygonsByMaterial = GetIntersectingPolygonsByMaterial(bmFuncInfo.Blocks, targetMesh);

                foreach (var polygonsByMat in polygonsByMaterial)
                {
                    var mesh = BuildMeshFromPolygons(polygonsByMat.Value);
                    // Material names are already unique keys in the grouping dictionary, so this
                    // Add cannot collide.
                    outputMeshByMaterial.Add(polygonsByMat.Key, mesh);
                }
            }
            catch (Exception e)
            {
                // Only the message of the caught exception is carried into the new one.
                throw new BlockModelProjectionException($"Unexpected exception from Block-Triangle Intersection Projection Approach. Reason: {e.Message}");
            }
            return outputMeshByMaterial;
        }

        private Dictionary<string, List<TriangularPolygon>> GetIntersectingPolygonsByMaterial(IEnumerable<MaterialBlock> blocks, Mesh targetMesh)
        {
            Dictionary<string, List<TriangularPolygon>> polygons = new Dictionary<string, List<TriangularPolygon>>(); 

            foreach (var block in blocks)
            {
                List<TriangularPolygon> polygonsByBlock = GetIntersectingdPolygons(block, targetMesh);
                
                // Blocks that cut no triangle add nothing, so a material whose blocks all miss the
                // mesh has no key in the result.
                if (polygonsByBlock != null && polygonsByBlock.Any())
                {
                    if(!polygons.TryGetValue(block.Material, out List<TriangularPolygon> polygonsByMaterial))
                    {
                        // A copy of the block's list starts the group, so later AddRange calls for
                        // other blocks of the same material extend this copy.
                        polygonsByMaterial = new List<TriangularPolygon>(polygonsByBlock);
                        polygons.Add(block.Material, polygonsByMaterial);
                    }
                    else
                    {
                        polygonsByMaterial.AddRange(polygonsByBlock);
                    }
                }
            }

            return polygons;
        }

        private List<TriangularPolygon> GetIntersectingdPolygons(MaterialBlock block, Mesh targetMesh)
        {
            var polygons = new List<TriangularPolygon>();

            foreach (var face in targetMesh.Triangles)
            {
                // The triangle's three corners are looked up through the face's vertex indices
                // into targetMesh.Vertices.
                List<Point3D> vertices
                    = BlockTriangleIntersection
                       .GetIntersectedPoints(block, _bmRotationVectors, _blockEdges, (targetMesh.Vertices[face.V1], targetMesh.Vertices[face.V2], targetMesh.Vertices[face.V3]));
                        
                // Point sets with fewer than three points are rejected by
                // TryBuildTriangularPolygonFromVertices and yield no polygon.
                if (vertices != null && vertices.Any() && TriangularPolygon.TryBuildTriangularPolygonFromVertices(vertices, out TriangularPolygon polygon))
                {
                    polygons.Add(polygon);
                }
            }

            return polygons;
        }

        private Mesh BuildMeshFromPolygons(List<TriangularPolygon> polygons)
        {
            var vertices = new List<Point3D>();
            var triangles = new List<IndexTriangle>();

            foreach (var polygon in polygons)
            {
                // Each polygon's indices are local to its own vertex list, so they are shifted by
                // the count already gathered. After a first polygon with five vertices (center
                // plus four), the second polygon's (0, 1, 2) becomes (5, 6, 7). Vertices shared by
                // neighbouring polygons are repeated, not merged.
                int vertexOffset = vertices.Count;

                vertices.AddRange(polygon.Vertices);
                triangles.AddRange(polygon.Triangles.Select(t => new IndexTriangle(t.V1 + vertexOffset, t.V2 + vertexOffset, t.V3 + vertexOffset)));
            }

            return _customMeshBuilder == null
                ? new Mesh(vertices, triangles)
                : _customMeshBuilder.Invoke(vertices, triangles);
        }

        /// <summary>
        /// Holds a fan triangulation of one intersection: vertex 0 is the average of the points,
        /// and the rest are the points in angular order.
        /// </summary>
        public class TriangularPolygon
        {
            private const int MINIMUM_VERTICES_NUM = 3;

            public List<Point3D> Vertices { get; private set; }
            public List<IndexTriangle> Triangles { get; private set; }

            private TriangularPolygon(List<Point3D> vertices, List<IndexTriangle> triangles)
            {
                Vertices = vertices;
                Triangles = triangles;
            }

            /// <summary>
            /// Returns false with a null polygon for fewer than three points; otherwise it always
            /// succeeds. The center is computed here and again inside SortPointsClockwise from the
            /// same points, so both agree.
            /// </summary>
            public static bool TryBuildTriangularPolygonFromVertices(List<Point3D> vertices, out TriangularPolygon polygon)
            {
                polygon = null;

                if (vertices.Count < MINIMUM_VERTICES_NUM)
                {
                    return false;
                }

                var centerPt = PointsSorter.GetCenterPoint(vertices);
                var sortedPt = PointsSorter.SortPointsClockwise(vertices);

                polygon = BuildPolygonFromSortedPoints(centerPt, sortedPt);

                return true;
            }
            private static TriangularPolygon BuildPolygonFromSortedPoints(Point3D centerPt, Point3D[] sortedPts)
            {
                // The center goes first so every fan triangle can use index 0, which shifts the
                // sorted points to indices 1 through n.
                var vertices = new List<Point3D> { centerPt };
                vertices.AddRange(sortedPts);

                int pointsNum = sortedPts.Length;
                List<IndexTriangle> faces = new List<IndexTriangle>();

                // Builds n triangles for n points, the last one wrapping back to the first point.
                // With four points the faces are (0,1,2), (0,2,3), (0,3,4) and (0,4,1).
                for (int i = 1; i <= pointsNum; i++)
                {
                    var face = new IndexTriangle(0, GetVertexIndex(i, sortedPts.Length), GetVertexIndex(i + 1, sortedPts.Length));
                    faces.Add(face);
                }

                return new TriangularPolygon(vertices, faces);
            }
            /// <summary>
            /// Wraps an index one past the last point back to 1; the loop never passes more than n
            /// + 1, so a single subtraction is enough.
            /// </summary>
            private static int GetVertexIndex(int index, int sourtedPointsCnt)
            {
                if (index > sourtedPointsCnt)
                {
                    index = index - sourtedPointsCnt;
                }
                return index;
            }
        }


        private static class PointsSorter
        {
            /// <summary>
            /// Plain coordinate average; for (0,0,0), (2,0,0) and (0,2,0) it gives (2/3, 2/3, 0).
            /// </summary>
            public static Point3D GetCenterPoint(IEnumerable<Point3D> rawPoints)
            {
                var x = rawPoints.Average(pt => pt.X);
                var y = rawPoints.Average(pt => pt.Y);
                var z = rawPoints.Average(pt => pt.Z);

                return new Point3D(x, y, z);
            }

            public static Point3D[] SortPointsClockwise(IEnumerable<Point3D> rawPoints)
            {
                Point3D centerPt = GetCenterPoint(rawPoints);

                // Shifting by the center puts the average at the origin, which the angle
                // comparisons below then use as their center.
                var adjacentPoints = rawPoints.Select(pt => new Point3D(pt.X - centerPt.X, pt.Y - centerPt.Y, pt.Z - centerPt.Z)).ToArray();
                // The sorting plane comes from the three shifted points spanning the widest
                // triangle, so collinear or repeated leading points do not flatten it.
                Plane plane = GetSortingPlane(adjacentPoints);

                // Sorts the whole array in place by angle around the origin, as seen in the
                // plane's own coordinates.
                QuickSort(ref adjacentPoints, new Point3D(0, 0, 0), plane, 0, adjacentPoints.Length - 1);

                // The shift is undone, so the returned points are back in the original
                // coordinates, now in angular order.
                return adjacentPoints.Select(pt => new Point3D(pt.X + centerPt.X, pt.Y + centerPt.Y, pt.Z + centerPt.Z)).ToArray();
            }

            private static Plane GetSortingPlane(Point3D[] points)
            {
                // Finds the point farthest from the first one, starting the search at index 1. At
                // least three points are needed, which TryBuildTriangularPolygonFromVertices
                // ensures.
                int far = 1;
                for (int n = 2; n < points.Length; n++)
                {
                    if (points[0].DistanceTo(points[n]) > points[0].DistanceTo(points[far]))
                    {
                        far = n;
                    }
                }

                var baseVector = new Vector3D(points[0], points[far]);
                int third = far == 1 ? 2 : 1;
                // Starting at -1 makes the first candidate always win, so third is set even when
                // every candidate is collinear with the base and scores zero.
                double bestArea = -1;
                for (int n = 1; n < points.Length; n++)
                {
                    if (n == far)
                    {
                        continue;
                    }

                    // The cross product length is twice the triangle area, which is enough for
                    // ranking candidates.
                    double area = Vector3D.Cross(baseVector, new Vector3D(points[0], points[n])).Length;
                    if (area > bestArea)
                    {
                        bestArea = area;
                        third = n;
                    }
                }

                return new Plane(points[0], points[far], points[third]);
            }

            /// <summary>
            /// Partitions the range around the element at pivotIndex, then recurses on each side
            /// that still holds more than one element; the array is changed in place.
            /// </summary>
            private static void QuickSort(ref Point3D[] points, Point3D centerPt, Plane plane, int left, int right)
            {
                int i = left;
                int j = right;
                int pivotIndex = left;

                while (i <= j)
                {
                    while (ComparePoints(centerPt, points[i], points[pivotIndex], plane))
                    {
                        i++;
                    }

                    while (ComparePoints(centerPt, points[pivotIndex], points[j], plane))
                    {
                        j--;
                    }

                    if (i <= j)
                    {
                        Point3D tmp = points[i];
                        points[i] = points[j];
                        points[j] = tmp;

                        i++;
                        j--;
                    }
                }

                if (left < j)
                {
                    QuickSort(ref points, centerPt, plane, left, j);
                }

                if (i < right)
                {
                    QuickSort(ref points, centerPt, plane, i, right);
                }
            }

            /// <summary>
            /// Orders by angle in the plane and, among equal angles, puts the point nearer the
            /// center first. It returns true only when pt1 strictly comes before pt2.
            /// </summary>
            private static bool ComparePoints(Point3D centerPt, Point3D pt1, Point3D pt2, Plane plane)
            {
                var angle1 = GetAngle(centerPt, pt1, plane);
                var angle2 = GetAngle(centerPt, pt2, plane);

                if (angle1 < angle2)
                {
                    return true;
                }
                else if (angle1 == angle2 && GetDistance(centerPt, pt1) < GetDistance(centerPt, pt2))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Both points are projected onto the sorting plane, and the angle runs from the
            /// projected center to the projected point in the plane's 2D coordinates.
            /// </summary>
            private static double GetAngle(Point3D centerPt, Point3D pt, Plane plane)
            {
                var cP = plane.Project(centerPt);
                var p = plane.Project(pt);

                double angleRadians = Math.Atan2(p.Y - cP.Y, p.X - cP.X);
                // Maps the atan2 range (-π, π] onto (0, 2π]. An angle of exactly 0 becomes 2π, so
                // a point straight along the plane's positive X direction sorts last, and -π/2
                // becomes 3π/2.
                if (angleRadians <= 0)
                {
                    angleRadians = Math.PI * 2 + angleRadians;
                }

                return angleRadians;
            }

            /// <summary>
            /// Measured in 3D rather than in the plane; it serves only to break angle ties.
            /// </summary>
            private static double GetDistance(Point3D pt1, Point3D pt2)
            {
                return pt1.DistanceTo(pt2);
            }
        }
    }
}
