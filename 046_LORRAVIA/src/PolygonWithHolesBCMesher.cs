/*
 * Triangulates a 2D polygon with holes. The outer boundary and each hole become LinearPaths at z =
 * 0 and are passed to IV1BCMesher, and its flat coordinate and index arrays are unpacked into
 * Point2D and IndexTriangle lists, dropping its first four vertices. Triangles lying inside a hole
 * are then removed. The static TriangulatePolygonWithHoles makes a new instance for each call and
 * returns the result through out parameters.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Meshes a polygon with holes through IV1BCMesher and then removes triangles whose three
    /// corners all lie on one hole boundary and whose centroid lies inside that hole.
    /// </summary>
    public class PolygonWithHolesBCMesher
    {
        private readonly IV1BCMesher _mesher;

        private Point2D[] _vertices;
        private IndexTriangle[] _triangles;

        public Point2D[] Vertices => _vertices;

        public IndexTriangle[] Triangles => _triangles;

        /// <summary>
        /// Count of leading mesher vertices discarded; triangle indices shift down by it, so raw
        /// index 7 becomes 3.
        /// </summary>
        private const int OFFSET = 4;

        /// <summary>
        /// Hole vertex arrays appended by PostProcessPolygonHoles and never cleared within an
        /// instance.
        /// </summary>
        private readonly List<Point2D[]> _pointsOnInnerHoles = new List<Point2D[]>();


        public PolygonWithHolesBCMesher(IV1BCMesher mesher)
        {
            // A null mesher throws ArgumentException.
            _mesher = mesher ?? throw new ArgumentException("The BCMesher cannot be null.");
                                            
        }

        private bool TriangulatePolygonWithHoles(PolygonWithHoles targetPolygon)
        {

            // The outer boundary goes at index 0 and the holes after it; the GetRange(1, ...) call
            // below relies on that order.
            var pointsOnOuterBoundary = new List<LinearPath>()
            {
                ConvertPolygonPointListToLinearPath(targetPolygon.Boundary)
            };

            foreach (var hole in targetPolygon.Holes)
            {
                pointsOnOuterBoundary.Add(ConvertPolygonPointListToLinearPath(hole));
            }

            // No extra interior points are passed to the mesher.
            _mesher.set(pointsOnOuterBoundary, new List<Point3D>());

            double[] rawVertices = _mesher.GetVerts();
            int[] rawTriangles = _mesher.GetTriangles();

            List<Point2D> points = ConvertFromRawVerticesData(rawVertices);
            List<IndexTriangle> tris = ConvertFromRawTriangleIndicesData(rawTriangles);

            PostProcessPolygonHoles(pointsOnOuterBoundary.GetRange(1, pointsOnOuterBoundary.Count - 1), points, tris);

            // Always returns true; failures surface only as exceptions from the mesher.
            return true;
        }

        private LinearPath ConvertPolygonPointListToLinearPath(List<System.Windows.Point> polygonPtList)
        {
            // Windows points are lifted into the z = 0 plane.
            return new LinearPath(polygonPtList.Select(pt => new Point3D(pt.X, pt.Y, 0.0)).ToArray());
        }

        private void PostProcessPolygonHoles(IEnumerable<LinearPath> holes,
            List<Point2D> polygonVertices, List<IndexTriangle> polygonTriangles)
        {
            foreach (LinearPath hole in holes)
            {
                _pointsOnInnerHoles.Add(hole.Vertices);
            }

            // Delete triangles inside the hole regions
            var trianglesInInnerHoles = new HashSet<IndexTriangle>();
            foreach (IndexTriangle tri in polygonTriangles)
            {
                if (IsTriangleFromHoles(tri, polygonVertices, _pointsOnInnerHoles))
                {
                    trianglesInInnerHoles.Add(tri);
                }
            }

            // Only triangles are filtered; vertices of dropped triangles stay in the array
            // unreferenced.
            _triangles = polygonTriangles.Where(tri => !trianglesInInnerHoles.Contains(tri)).ToArray();
            _vertices = polygonVertices.ToArray();
        }

        private static List<Point2D> ConvertFromRawVerticesData(double[] rawData)
        {
            List<Point2D> points = new List<Point2D>();

            // rawData holds x,y pairs, and pairs before offset OFFSET*2 = 8 are skipped. For
            // example, 12 doubles yield two points, taken from elements 8 to 11.
            for (int i = 0; i < rawData.Count(); i = i + 2)
            {
                if (i >= OFFSET * 2)
                {
                    points.Add(new Point2D(rawData[i], rawData[i + 1]));
                }
            }

            return points;
        }

        private static List<IndexTriangle> ConvertFromRawTriangleIndicesData(int[] rawData)
        {
            List<IndexTriangle> ress = new List<IndexTriangle>();

            for (int i = 0; i < rawData.Count(); i += 3)
            {
                // Each triple of raw indices becomes one triangle, shifted by OFFSET to match the
                // trimmed point list.
                ress.Add(new IndexTriangle(rawData[i] - OFFSET, rawData[i + 1] - OFFSET, rawData[i + 2] - OFFSET));
            }

            return ress;
        }

        private static bool IsTriangleFromHoles(IndexTriangle tri, List<Point2D> polygonVertices,
            List<Point2D[]> inenerHolePoints)
        {

            bool ArePointsIndentical(Point2D ptA, Point2D ptB)
            {
                // Corners match hole vertices by position within 1e-5, not by index.
                return ptA.DistanceTo(ptB) < 1E-5;
            }

            bool IsTriangleInHole(int[] triangleIndices, List<Point2D> h , Point2D[] ptsInHole)
            {
                int count = 0;
                foreach (int idx in triangleIndices)
                {
                    foreach (Point2D ptInHole in ptsInHole)
                    {
                        if (ArePointsIndentical(h[idx], ptInHole))
                        {
                            count += 1;
                            break;
                        }
                    }
                }
                // A triangle is dropped only when all three corners match vertices of the same
                // hole and its centroid lies inside that hole; corners spread across two holes do not count.
                if (count != 3)
                {
                    return false;
                }
                // Centroid test separates triangles inside the hole from ones spanning it outside,
                // whose corners can also all lie on the hole boundary.
                double cx = (h[triangleIndices[0]].X + h[triangleIndices[1]].X + h[triangleIndices[2]].X) / 3.0;
                double cy = (h[triangleIndices[0]].Y + h[triangleIndices[1]].Y + h[triangleIndices[2]].Y) / 3.0;
                return devDept.Geometry.Utility.PointInPolygon(new Point2D(cx, cy), ptsInHole);
            }

            int[] triangleIndices = tri.ToArray();

            // Check whether triangle comprise points on holes.
            foreach (Point2D[] ptsInHole in inenerHolePoints)
            {
                if (IsTriangleInHole(triangleIndices, polygonVertices, ptsInHole))
                {
                    return true;
                }

            }
            return false;
        }

        public static bool TriangulatePolygonWithHoles(IV1BCMesher mesher, PolygonWithHoles targetPolygon,
            out Point2D[] vertices, out IndexTriangle[] triangles)
        {
            // Both outputs stay null when meshing reports failure.
            vertices = null;
            triangles = null;

            var meshHelper = new PolygonWithHolesBCMesher(mesher);
            bool meshSuccess = meshHelper.TriangulatePolygonWithHoles(targetPolygon);
            if (meshSuccess)
            {
                vertices = meshHelper.Vertices;
                triangles = meshHelper.Triangles;
            }

            return meshSuccess;
        }
    }
}
