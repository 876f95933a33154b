/*
 * Projects block model blocks onto a target mesh. Each block is intersected with every mesh
 * triangle, each resulting point set becomes a fan of triangles around its centroid, and the fans
 * are merged into one mesh per block material. BuildMeshByMaterials drives the flow through
 * GetIntersectingPolygonsByMaterial, GetIntersectingdPolygons and BuildMeshFromPolygons. The
 * nested PointsSorter orders each point set by angle before it is fanned. The rotation vectors and
 * edge list given to the constructor are forwarded unchanged into every intersection call, and the
 * optional mesh builder delegate replaces the default Mesh constructor at the final step.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BlockModel
{
    public class BlockTriangleIntersectionProjectionApproach : IBlockModelProjectionApproach
    {
        /// <summary>
        /// Receives the merged vertex and triangle lists of one material and returns the mesh built
        /// from them.
        /// </summary>
        public delegate Mesh MeshBuildDelegate(List<Point3D> vertices, List<IndexTriangle> triangles);

        /// <summary>
        /// Held only to be passed unchanged to each block-triangle intersection call.
        /// </summary>
        private readonly (Point3D, Point3D, Point3D) _bmRotationVectors;
        /// <summary>
        /// Pairs of indices describing block edges, also only forwarded to the intersection call.
        /// </summary>
        private readonly IReadOnlyList<(int, int)> _blockEdges;
        /// <summary>
        /// May be null, in which case BuildMeshFromPolygons calls the Mesh constructor directly.
        /// </summary>
        private MeshBuildDelegate _customMeshBuilder;

        /// <summary>
        /// Fan-shaped polygon: vertex 0 is the centroid of the input points and vertices 1..n are
        /// those points in sorted order, with one triangle per input point.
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
            /// Returns false with a null polygon for fewer than three points and true in every
            /// other case. The centroid is computed here and again inside the sort, over the same
            /// points.
            /// </summary>
            public static bool TryBuildTriangularPolygonFromVertices(List<Point3D> vertices, out TriangularPolygon polygon)
            {
                polygon = null;
                if (vertices.Count < MINIMUM_VERTICES_NUM)
                    return false;

                Point3D centerPt = PointsSorter.GetCenterPoint(vertices);
                Point3D[] sortedPts = PointsSorter.SortPointsClockwise(vertices);
                polygon = BuildPolygonFromSortedPoints(centerPt, sortedPts);

                return true;
            }

            private static TriangularPolygon BuildPolygonFromSortedPoints(Point3D centerPt, Point3D[] sortedPts)
            {
                List<Point3D> vertices = new List<Point3D>() { centerPt };
                vertices.AddRange(sortedPts);
                int sortedPtsCnt = sortedPts.Length;

                List<IndexTriangle> triangles = new List<IndexTriangle>();
                for (int i = 1; i <= sortedPtsCnt; i++)
                {
                    // Triangle i joins the centroid with point i and the next point, wrapping the
                    // last back to the first. With four points this gives (0,1,2), (0,2,3),
                    // (0,3,4) and (0,4,1).
                    IndexTriangle triangle = new IndexTriangle(0, GetVertexIndex(i, sortedPts.Length), GetVertexIndex(i + 1, sortedPts.Length));
                    triangles.Add(triangle);
                }

                return new TriangularPolygon(vertices, triangles);
            }

            /// <summary>
            /// Maps n+1 back to 1 and leaves 1..n unchanged; the loop above never passes more than
            /// n+1, so one subtraction is enough.
            /// </summary>
            private static int GetVertexIndex(int index, int sourtedPointsCnt)
            {
                if (index > sourtedPointsCnt)
                    index -= sourtedPointsCnt;
                return index;
            }
        }

        public BlockTriangleIntersectionProjectionApproach((Point3D, Point3D, Point3D) bmRotationVectors, IReadOnlyList<(int, int)> edges, MeshBuildDelegate meshBuilder)
        {
            _bmRotationVectors = bmRotationVectors;
            _blockEdges = edges;
            _customMeshBuilder = meshBuilder;
        }

        #region Public members

        /// <summary>
        /// Returns an empty dictionary when no block produces any polygon. Any exception is
        /// rethrown as BlockModelProjectionException whose text carries only the original message.
        /// </summary>
        public Dictionary<string, Mesh> BuildMeshByMaterials(BlockModelMaterialFunctionInformation bmFuncInfo, Mesh targetMesh)
        {
            Dictionary<string, Mesh> meshByMaterials = new Dictionary<string, Mesh>();
            try
            {
                foreach (KeyValuePair<string, List<TriangularPolygon>> polygonsByMaterial in GetIntersectingPolygonsByMaterial(bmFuncInfo.Blocks, targetMesh))
                {
                    Mesh mesh = BuildMeshFromPolygons(polygonsByMaterial.Value);
                    meshByMaterials.Add(polygonsByMaterial.Key, mesh);
                }
            }
            catch (Exception ex)
            {
                throw new BlockModelProjectionException($"Unexpected exception from Block-Triangle Intersection Projection Approach. Reason: {ex.Message}");
            }

            return meshByMaterials;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Blocks yielding no polygons get no entry, so every key maps to a non-empty list, and
        /// blocks sharing a material accumulate into the same list.
        /// </summary>
        private Dictionary<string, List<TriangularPolygon>> GetIntersectingPolygonsByMaterial(IEnumerable<MaterialBlock> blocks, Mesh targetMesh)
        {
            Dictionary<string, List<TriangularPolygon>> polygonsByMaterial = new Dictionary<string, List<TriangularPolygon>>();
            foreach (var block in blocks)
            {
                List<TriangularPolygon> intersectingPolygons = GetIntersectingdPolygons(block, targetMesh);
                if (!(intersectingPolygons?.Any() ?? false))
                    continue;

                if (!polygonsByMaterial.TryGetValue(block.Material, out var polygons))
                {
                    polygons = new List<TriangularPolygon>(intersectingPolygons);
                    polygonsByMaterial.Add(block.Material, polygons);
                }
                else
                    polygons.AddRange(intersectingPolygons);
            }

            return polygonsByMaterial;
        }

        /// <summary>
        /// Tests this one block against every triangle of the target mesh, so total work grows with
        /// blocks times triangles. Triangles whose intersection is null, empty or has fewer than
        /// three points add nothing.
        /// </summary>
        private List<TriangularPolygon> GetIntersectingdPolygons(MaterialBlock block, Mesh targetMesh)
        {
            List<TriangularPolygon> polygons = new List<TriangularPolygon>();
            foreach (IndexTriangle triangle in targetMesh.Triangles)
            {
                var points = BlockTriangleIntersection.GetIntersectedPoints(block, _bmRotationVectors, _blockEdges,
                    (targetMesh.Vertices[triangle.V1], targetMesh.Vertices[triangle.V2], targetMesh.Vertices[triangle.V3]));
                if (points != null && points.Any() && TriangularPolygon.TryBuildTriangularPolygonFromVertices(points, out var polygon))
                    polygons.Add(polygon);
            }

            return polygons;
        }

        private Mesh BuildMeshFromPolygons(List<TriangularPolygon> polygons)
        {
            List<Point3D> vertices = new List<Point3D>();
            List<IndexTriangle> triangles = new List<IndexTriangle>();

            foreach (TriangularPolygon polygon in polygons)
            {
                // Shifts each polygon's local indices into the merged lists. For example, after a
                // first polygon of five vertices (centroid plus four points), the second polygon's
                // triangle (0,1,2) becomes (5,6,7). Vertices are not shared between polygons, so
                // coincident points appear more than once.
                int vertexOffset = vertices.Count;

                vertices.AddRange(polygon.Vertices);
                triangles.AddRange(
                    polygon.Triangles.Select(t => new IndexTriangle(t.V1 + vertexOffset, t.V2 + vertexOffset, t.V3 + vertexOffset)));
            }

            if (_customMeshBuilder == null)
                return new Mesh(vertices, triangles);
            return _customMeshBuilder(vertices, triangles);
        }

        #endregion

        #region Points Sorting Logic

        private static class PointsSorter
        {
            public static Point3D GetCenterPoint(IEnumerable<Point3D> rawPoints)
            {
                // Plain arithmetic mean of each coordinate; callers here always pass at least
                // three points.
                double x = rawPoints.Average(pt => pt.X);
                double y = rawPoints.Average(pt => pt.Y);
                double z = rawPoints.Average(pt => pt.Z);

                return new Point3D(x, y, z);
            }

            /// <summary>
            /// Points are shifted so the centroid sits at the origin. Angles are then measured
            /// around the origin in a plane through the three shifted points spanning the widest
            /// triangle, so collinear or repeated leading points do not flatten it, and the
            /// centroid is added back afterwards. The caller guarantees at least three points.
            /// </summary>
            public static Point3D[] SortPointsClockwise(IEnumerable<Point3D> rawPoints)
            {
                Point3D centerPt = GetCenterPoint(rawPoints);
                Point3D[] shiftedPoints = rawPoints.Select(pt => new Point3D(pt.X - centerPt.X, pt.Y - centerPt.Y, pt.Z - centerPt.Z)).ToArray();
                Plane plane = GetSortingPlane(shiftedPoints);

                // After shifting, the centroid sits at the origin, so angles are measured around
                // the origin; the array is sorted in place over its full range.
                QuickSort(ref shiftedPoints, new Point3D(0, 0, 0), plane, 0, shiftedPoints.Length - 1);
                return shiftedPoints.Select(pt => new Point3D(pt.X + centerPt.X, pt.Y + centerPt.Y, pt.Z + centerPt.Z)).ToArray();
            }

            /// <summary>
            /// Takes points[0], the point farthest from it, and then the point whose vector from
            /// points[0] gives the largest cross-product length with that base edge, and builds the
            /// plane through those three.
            /// </summary>
            private static Plane GetSortingPlane(Point3D[] points)
            {
                int far = 1;
                for (int n = 2; n < points.Length; n++)
                {
                    if (points[0].DistanceTo(points[n]) > points[0].DistanceTo(points[far]))
                        far = n;
                }

                Vector3D baseVector = new Vector3D(points[0], points[far]);
                // Starting value only; with a best area of -1, the first candidate other than far
                // always replaces it.
                int third = far == 1 ? 2 : 1;
                double bestArea = -1;
                for (int n = 1; n < points.Length; n++)
                {
                    if (n == far)
                        continue;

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
            /// Hoare-style partition ordering points by ComparePoints, using the element at index
            /// left as the pivot, read by index on each comparison.
            /// </summary>
            private static void QuickSort(ref Point3D[] points, Point3D centerPt, Plane plane, int left, int right)
            {
                int i = left, j = right;
                int c = left;
                while (i <= j)
                {
                    // i skips points ordered strictly before the pivot and j skips points strictly
                    // after it; points equal to the pivot stop both scans and are swapped.
                    while (ComparePoints(centerPt, points[i], points[c], plane))
                        i++;

                    while (ComparePoints(centerPt, points[c], points[j], plane))
                        j--;

                    if (i <= j)
                    {
                        Point3D tmp = points[i];
                        points[i] = points[j];
                        points[j] = tmp;

                        i++;
                        j--;
                    }
                }

                // Recurses on both sides once i and j cross; ranges of one element or fewer end
                // the recursion.
                if (left < j)
                    QuickSort(ref points, centerPt, plane, left, j);
                if (i < right)
                    QuickSort(ref points, centerPt, plane, i, right);
            }

            /// <summary>
            /// True when pt1 strictly precedes pt2: smaller angle first, and for exactly equal
            /// angles the point nearer the center first. Equal angle and equal distance give false
            /// in both directions.
            /// </summary>
            private static bool ComparePoints(Point3D centerPt, Point3D pt1, Point3D pt2, Plane plane)
            {
                double angle1 = GetAngle(centerPt, pt1, plane);
                double angle2 = GetAngle(centerPt, pt2, plane);
                if (angle1 < angle2)
                    return true;

                double dist1 = GetDistance(centerPt, pt1);
                double dist2 = GetDistance(centerPt, pt2);
                return angle1 == angle2 && dist1 < dist2;
            }

            /// <summary>
            /// Projects both points into the plane's 2D coordinates and takes Atan2, which lies in
            /// (-π, π]; non-positive results are shifted by 2π, so the angle lies in (0, 2π]. A
            /// point along the plane's positive X direction gets 2π and sorts last, while one along
            /// its negative Y direction gets 3π/2.
            /// </summary>
            private static double GetAngle(Point3D centerPt, Point3D pt, Plane plane)
            {
                Point2D centerPt2d = plane.Project(centerPt);
                Point2D checkedPt2d = plane.Project(pt);
                double angle = Math.Atan2(checkedPt2d.Y - centerPt2d.Y, checkedPt2d.X - centerPt2d.X);
                if (angle <= 0)
                    angle = 2 * Math.PI + angle;

                return angle;
            }

            private static double GetDistance(Point3D pt1, Point3D pt2)
            {
                return pt1.DistanceTo(pt2);
            }
        }

        #endregion
    }
}
