using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Interpolates scalar values stored at 3D points by triangulating the points and blending the
    /// values over the triangle or edge that holds a query point.
    /// </summary>
    public class BCInterpolator
    {
        #region Member Variables
        // Triangulation
        public devDept.Eyeshot.Entities.Mesh triMesh;

        // Original 3D Points - needed for interpolation only
        private Dictionary<Point3D, double> point_to_value;

        // If the line (in 3D space) has no angle with the XY plane, then it is rotated to a flat state manually because CGAL won't work otherwise
        private bool isRotated;
        private Rotation rotation;
        #endregion


        #region Constructors
        /*
         * Initialize the BCInterpolator from composed components.
         */
        public BCInterpolator()
        {

        }

        /*
         * Initialize the BCInterpolator from a known list of vertices and their values.
         */
        public BCInterpolator(Dictionary<Point3D, double> input_point_to_value)
        {
            // Calling this constructor handles the initialization as well.
            Initialize(input_point_to_value);
        }

        /*
         * Initialize the BCInterpolator from a known list of vertices and their values.
         * This is really the constructor, but I wasn't able to find a clean, consistent way to assign all of the constructor's responsibilities to one common initialization method.
         */
        public void Initialize(Dictionary<Point3D, double> input_point_to_value)
        {
            point_to_value = new Dictionary<Point3D, double>();
            foreach (KeyValuePair<Point3D, double> kvp in input_point_to_value)
                point_to_value.Add((kvp.Key as Point2D).Clone() as Point3D, kvp.Value);

            // With fewer than three points no mesh is built, so triMesh stays null and every later
            // interpolation returns false.
            if (point_to_value.Count() < 3)
                return;

            // Determine if the line doesn't fit the XY Plane
            IList<Point3D> pointList = point_to_value.Keys.ToList();

            isRotated = false;
            Vector3D planeAxis = Utility.FitPlane(pointList).AxisZ;
            planeAxis.Normalize();
            Vector3D XYAxis = new Vector3D(0, 0, 1);

            // The limit is the square root of double machine epsilon, about 1.49e-8. The test is
            // true when the fitted plane normal is almost perpendicular to Z, that is, when the
            // points lie in a near-vertical plane.
            if (Math.Abs(Vector3D.Dot(XYAxis, planeAxis)) < Math.Sqrt(2.220446049250313e-16))
            {
                isRotated = true;
                Vector3D axis = Vector3D.Cross(XYAxis, planeAxis);
                Point3D basePoint = (point_to_value.First().Key as Point2D).Clone() as Point3D;
                double angle = Vector3D.AngleBetween(XYAxis, planeAxis);
                // The rotation is kept so that query points can be moved into the same frame as
                // the stored points.
                rotation = new Rotation(angle, axis, basePoint);
                foreach (Point3D p in point_to_value.Keys.ToList())
                {
                    double val = point_to_value[p];
                    Point3D transformed = (p as Point2D).Clone() as Point3D;
                    // The old key is removed and a rotated copy is added, so the dictionary keys
                    // match the coordinates given to the triangulation.
                    point_to_value.Remove(p);
                    transformed.TransformBy(rotation);
                    point_to_value.Add(transformed, val);
                }

                pointList = point_to_value.Keys.ToList();
            }
            
            // Triangulate may return null, and Interpolate_TINTriangulation treats that as not
            // interpolable.
            triMesh = UtilityEx.Triangulate(pointList, Mesh.natureType.Smooth);
            if (triMesh != null)
                triMesh.Regen(0);
        }

        public bool Interpolate_TINTriangulation(Point3D testPoint, out double interpolatedValue, double epsilon = -1)
        {
            bool canBeInterpolated = false;
            // double.MaxValue is the output whenever false is returned.
            interpolatedValue = double.MaxValue;

            if (point_to_value.Count() < 3 || triMesh == null)
                return canBeInterpolated;

            Point3D p = (testPoint as Point2D).Clone() as Point3D;
            // Query points get the same rotation as the stored points.
            if (isRotated == true)
                p.TransformBy(rotation);

            // A non-positive epsilon, including the default -1, falls back to about 1.49e-8.
            double eps = 0 < epsilon ? epsilon : Math.Sqrt(2.220446049250313e-16);
            // This cheap test against the whole mesh box rejects a point before any triangle is
            // checked.
            if (triMesh.BoxMin.X - eps <= p.X && p.X <= triMesh.BoxMax.X + eps &&
                triMesh.BoxMin.Y - eps <= p.Y && p.Y <= triMesh.BoxMax.Y + eps &&
                triMesh.BoxMin.Z - eps <= p.Z && p.Z <= triMesh.BoxMax.Z + eps)
            {
                for (int i = 0; i < triMesh.Triangles.Length; i++)
                {
                    Point3D[] tri = { triMesh.Vertices[triMesh.Triangles[i].V1], triMesh.Vertices[triMesh.Triangles[i].V2], triMesh.Vertices[triMesh.Triangles[i].V3] };
                    var boundingBoxMin = new Point3D(Math.Min(tri[0].X, Math.Min(tri[1].X, tri[2].X)),
                        Math.Min(tri[0].Y, Math.Min(tri[1].Y, tri[2].Y)),
                        Math.Min(tri[0].Z, Math.Min(tri[1].Z, tri[2].Z)));
                    var boundingBoxMax = new Point3D(Math.Max(tri[0].X, Math.Max(tri[1].X, tri[2].X)),
                        Math.Max(tri[0].Y, Math.Max(tri[1].Y, tri[2].Y)),
                        Math.Max(tri[0].Z, Math.Max(tri[1].Z, tri[2].Z)));

                    if (boundingBoxMin.X - eps <= p.X && p.X <= boundingBoxMax.X + eps &&
                        boundingBoxMin.Y - eps <= p.Y && p.Y <= boundingBoxMax.Y + eps &&
                        boundingBoxMin.Z - eps <= p.Z && p.Z <= boundingBoxMax.Z + eps)
                    {
                        Plane planeX = new Plane(tri[0], tri[1], tri[2]);
                        Point2D projected = planeX.Project(p);
                        // The point must lie within eps of the triangle's plane, not only inside
                        // its box.
                        if (planeX.PointAt(projected).DistanceTo(p) < eps)
                        {
                            // Determine if the point is inside the triangle
                            Point2D[] projectedTri = new Point2D[3];
                            projectedTri[0] = planeX.Project(tri[0]);
                            projectedTri[1] = planeX.Project(tri[1]);
                            projectedTri[2] = planeX.Project(tri[2]);

                            if (Utility.PointInTriangle(projected.X, projected.Y, projectedTri[0].X, projectedTri[0].Y, projectedTri[1].X, projectedTri[1].Y, projectedTri[2].X, projectedTri[2].Y))
                            {
                                // Values are looked up by mesh vertex, so each vertex must match a
                                // key of point_to_value. The first triangle that contains the
                                // point wins.
                                double[] vals = { point_to_value[tri[0]], point_to_value[tri[1]], point_to_value[tri[2]] };
                                Point3D[] pts = { tri[0], tri[1], tri[2] };
                                interpolatedValue = interpolateInTri(vals, pts, p);
                                canBeInterpolated = true;
                                break;
                            }

                            // Determine if the point is on an edge
                            for (int v = 0; v < tri.Length; v++)
                            {
                                if (Utility.IsPointOnSegment(projected, projectedTri[v], projectedTri[(v + 1) % tri.Length], eps))
                                {
                                    double[] vals = { point_to_value[tri[v]], point_to_value[tri[(v + 1) % tri.Length]] };
                                    Point3D[] pts = { tri[v], tri[(v + 1) % tri.Length] };
                                    interpolatedValue = interpolateOnEdge(vals, pts, p);
                                    canBeInterpolated = true;
                                    break;
                                }
                            }
                            // The break above only leaves the edge loop; this one ends the
                            // triangle search.
                            if (canBeInterpolated)
                                break;
                        }
                    }
                }
            }

            return canBeInterpolated;
        }
        #endregion


        #region Static Methods
        /*
         * nodeVals and nodePts must both come from the same triangle and be ordered such that the value at nodePts[i] is at nodeVals[i]
         */
        public static double interpolateInTri(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            // If all of the values are the same, just return that
            double singleValueTest = nodeVals[0];
            // Equal values return early, which also skips the divisor for degenerate triangles.
            if (nodeVals.All(v => v == singleValueTest))
                return singleValueTest;

            Point2D[] tri = new Point2D[3];
            Plane planeX = new Plane(nodePts[0], nodePts[1], nodePts[2]);
            for (int i = 0; i < tri.Length; i++)
            {
                tri[i] = planeX.Project(nodePts[i]);
            }

            Point2D p = planeX.Project(location);

            // Perform the linear interpolation
            double[] arealCoords = new double[tri.Length];
            // These are barycentric weights in the plane frame. Example: tri (0,0),(1,0),(0,1) and
            // p (0.25,0.25) give divisor 1 and weights 0.5, 0.25, 0.25, so values 10, 20, 30 give
            // 17.5.
            double divisor = (tri[1].Y - tri[2].Y) * (tri[0].X - tri[2].X) + (tri[2].X - tri[1].X) * (tri[0].Y - tri[2].Y);
            arealCoords[0] = ((tri[1].Y - tri[2].Y) * (p.X - tri[2].X) + (tri[2].X - tri[1].X) * (p.Y - tri[2].Y)) / divisor;
            arealCoords[1] = ((tri[2].Y - tri[0].Y) * (p.X - tri[2].X) + (tri[0].X - tri[2].X) * (p.Y - tri[2].Y)) / divisor;
            arealCoords[2] = 1 - arealCoords[0] - arealCoords[1];

            double product = 0;
            for (int i = 0; i < tri.Length; i++)
            {
                product += arealCoords[i] * nodeVals[i];
            }

            // NaN and infinities, for example from a zero divisor, become double.MaxValue, the
            // same value reported on failure.
            if ((Double.MinValue < product && product < Double.MaxValue) == false) product = double.MaxValue;
            return product;
        }

        /*
         * nodeVals and nodePts must both come from the same line and be ordered such that the value at nodePts[i] is at nodeVals[i]
         */
        public static double interpolateOnEdge(double[] nodeVals, Point3D[] nodePts, Point3D location)
        {
            // Equal end values need no distance computation.
            if (nodeVals[0] == nodeVals[1])
            {
                return nodeVals[0];
            }

            Point3D p1 = nodePts[0];
            double v1 = nodeVals[0];
            Point3D p2 = nodePts[1];
            double v2 = nodeVals[1];
            Vector3D v = new Vector3D(p1, p2);
            double result = double.MaxValue;
            // Edges shorter than about 1.49e-8 return the mean of the two values.
            if (v.Length > -1.490116119385e-08 && v.Length < 1.490116119385e-08)
            {
                result = (v1 + v2) / 2;
            }
            else
            {
                // The value is linear in the distance from p1. For an edge of length 4 with values
                // 2 and 10, a location 1 from p1 gives 2 + 8/4 = 4. The distance is unsigned, so
                // the location is taken to lie between the ends.
                result = ((v2 - v1) / v.Length) * p1.DistanceTo(location) + v1;
            }
            return result;
        }
        #endregion
    }
}
