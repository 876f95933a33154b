using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Intersection algorithms on 3D triangles.
    /// </summary>
    public class LORRAVIAIntersection
    {
        public enum RayTriangleIntersectionType {
            None = 0,                  ///< No intersection.
            RayOriginOnTriangle,  ///< Ray Origin is on the triangle, everything else returns None. point_of_intersection will be ray origin.
            RayOnTrianglePlaneAndCollinear,       ///< Ray lies on the triangle plane and is collinear.
            NonCollinear          ///< Ray does not lie on the triangle plane and is not collinear.
        };

        /// <summary>
        /// Computes the intersection type and point where a ray intersects a triangle.
        /// </summary>
        /// <param name="origin">ray origin</param>
        /// <param name="direction_normalized">ray direction</param>
        /// <param name="v0">triangle vertex 0</param>
        /// <param name="v1">triangle vertex 1</param>
        /// <param name="v2">triangle vertex 2</param>
        /// <param name="point_of_intersection">resultant point of intersection. invalid if no intersection</param>
        /// <param name="epsilon">numerical error tolerance</param>
        /// <returns>The type of intersection.</returns>
        public static RayTriangleIntersectionType ray_triangle_and_collinear_intersection_type (Vector3 origin,
                                                                                                Vector3 direction_normalized,
                                                                                                Vector3 v0,
                                                                                                Vector3 v1,
                                                                                                Vector3 v2,
                                                                                                out Vector3 point_of_intersection,
                                                                                                double epsilon = 1e-9)
        {
            // The regular Möller-Trumbore hit is tried first; the coplanar handling below runs
            // only when it misses.
            if (ray_triangle (origin, direction_normalized, v0, v1, v2, out point_of_intersection, epsilon))
            {
                return RayTriangleIntersectionType.NonCollinear;
            }

            var p1 = v1 - v0;
            var p2 = v2 - v0;
            // A fixed tolerance for the coplanar tests, independent of the epsilon argument.
            double hit_eps = 1e-6;

            // Checks whether the origin lies in the triangle's plane. The normal is not
            // normalized, so the tolerance effectively scales with the triangle's area.
            if (point_plane(origin, p1.cross (p2), v0, hit_eps))
            {
                // An origin inside the triangle counts as a hit at the origin itself, before any
                // edge crossing is checked.
                if (point_triangle_assume_coplanar(origin, v0, v1, v2, hit_eps))
                {
                    point_of_intersection = origin;
                    return RayTriangleIntersectionType.RayOriginOnTriangle;
                }
                else if (ray_triangle_assume_collinear(origin, direction_normalized, v0, v1, v2, out point_of_intersection, hit_eps))
                {
                    return RayTriangleIntersectionType.RayOnTrianglePlaneAndCollinear;
                }
                else return RayTriangleIntersectionType.None;
            }
            else return RayTriangleIntersectionType.None;
        }

        /// <summary>
        /// Determines intersection between ray and triangle.
        /// </summary>
        /// <param name="origin">ray origin</param>
        /// <param name="direction_normalized">ray direction</param>
        /// <param name="v0">triangle vertex 0</param>
        /// <param name="v1">triangle vertex 1</param>
        /// <param name="v2">triangle vertex 2</param>
        /// <param name="epsilon">numerical error tolerance</param>
        /// <returns>True if there is an intersection.</returns>
        public static bool ray_triangle_and_collinear(Vector3 origin,
                                                      Vector3 direction_normalized,
                                                      Vector3 v0,
                                                      Vector3 v1,
                                                      Vector3 v2,
                                                      out Vector3 point_of_intersection,
                                                      double epsilon = 1e-9)
        {
            return RayTriangleIntersectionType.None != ray_triangle_and_collinear_intersection_type(origin,
                                                                                                    direction_normalized,
                                                                                                    v0,
                                                                                                    v1,
                                                                                                    v2,
                                                                                                    out point_of_intersection,
                                                                                                    epsilon);
        }

        /// <summary>
        /// https://en.wikipedia.org/wiki/M%C3%B6ller%E2%80%93Trumbore_intersection_algorithm
        /// </summary>
        public static bool ray_triangle(Vector3 origin,
                                        Vector3 direction_normalized,
                                        Vector3 v0,
                                        Vector3 v1,
                                        Vector3 v2,
                                        out Vector3 point_of_intersection,
                                        double epsilon = 1e-9)
        {
            // Stays NaN on every miss, so callers must test the return value rather than the
            // point.
            point_of_intersection = Vector3.Invalid;

            var dE1 = v1 - v0;
            var dE2 = v2 - v0;

            var dP = direction_normalized.cross(dE2);
            var dD = dE1.dot(dP);

            // A near-zero determinant means the ray runs parallel to the triangle plane.
            if (dD.IsEqualTo(0, epsilon))
            {
                return false;
            }
            
            var dD_inv = 1.0 / dD;

            var dT = origin - v0;

            var dU = dD_inv * dT.dot(dP);

            // u and v are barycentric coordinates. Widening the bounds by epsilon lets hits
            // exactly on an edge count.
            if ((dU < 0.0 - epsilon) || (dU > 1.0 + epsilon))
            {
                return false;
            }

            var dQ = dT.cross(dE1);

            var dV = dD_inv * direction_normalized.dot(dQ);

            if ((dV < 0.0 - epsilon) || (dU + dV > 1.0 + epsilon))
            {
                return false;
            }

            var t = dD_inv * dE2.dot(dQ);

            // Requires t greater than epsilon, so hits at or behind the origin are rejected;
            // origin-on-triangle cases are handled by the caller.
            if (t > epsilon) // Ray intersection
            {
                point_of_intersection = origin + direction_normalized * t;
                return true;
            }

            return false;
        }

        public static bool point_plane(Vector3 point,
                                       Vector3 plane_normal,
                                       Vector3 plane_origin,
                                       double hit_eps = 1e-6)
        {
            var c = plane_normal.dot(plane_origin);
            // Compares the signed plane equation n·p − n·v0 against zero.
            return (plane_normal.dot(point) - c).IsEqualTo(0, hit_eps);
        }

        public static bool point_triangle_assume_coplanar(Vector3 point,
                                                          Vector3 v0,
                                                          Vector3 v1,
                                                          Vector3 v2,
                                                          double hit_eps = 1e-6)
        {
            //as if triangle was on plane z = 0
            //point in triangle test for 2D triangles
            //4.4 An Edge Crossing Algorithm
            //using Cramer's rule to intersect ray
            //Hill, F.S. Jr., Computer Graphics using OpenGL, Prentice Hall, Inc., Upper Saddle River, NJ, 07458, USA, ISBN 0-02-354854-7(c), 2001

            var p1 = v1 - v0;
            var p2 = v2 - v0;

            var n = p1.cross(p2);
            var p3 = point - v0;
            // Dividing by n·n gives barycentric weights. A degenerate triangle gives denom 0 and
            // is treated as containing no point.
            var denom = n.dot(n);
            if (denom == 0)
            {
                return false;
            }

            //alpha
            var alpha = p1.cross(p3).dot(n) / denom;

            if ((alpha < (0 - hit_eps)) || (alpha > (1 + hit_eps)))
            {
                return false;
            }

            //beta
            var beta = p3.cross(p2).dot(n) / denom;

            if ((beta < (0 - hit_eps)) || (beta + alpha > (1 + hit_eps)))
            {
                return false;
            }

            return true;
        }

        //highly dependent on hit_eps
        //a failure may result from a WidgetEditing.BIMComponent is selected
        //  and has a handle corner vertex that is a very thin triangle in that screen space
        public static bool ray_triangle_assume_collinear(Vector3 ray_origin,
                                                         Vector3 ray_direction_normalized,
                                                         Vector3 v0,
                                                         Vector3 v1,
                                                         Vector3 v2,
                                                         out Vector3 point_of_intersection,
                                                         double hit_eps = 1e-6)
        {
            point_of_intersection = Vector3.Invalid;

            // Each edge can add at most one point, so three slots are always enough.
            Vector3[] pointsIntersected = new Vector3[3];
            int indexIntersected = 0;

            bool isHit01 = ray_segment(ray_origin,
                                       ray_direction_normalized,
                                       v0,
                                       v1,
                                       out Vector3 pointHit01,
                                       hit_eps);
            if (isHit01) { pointsIntersected[indexIntersected++] = pointHit01; }

            bool isHit12 = ray_segment(ray_origin,
                                       ray_direction_normalized,
                                       v1,
                                       v2,
                                       out Vector3 pointHit12,
                                       hit_eps);
            if (isHit12) { pointsIntersected[indexIntersected++] = pointHit12; }

            bool isHit20 = ray_segment(ray_origin,
                                       ray_direction_normalized,
                                       v0,
                                       v2,
                                       out Vector3 pointHit20,
                                       hit_eps);
            if (isHit20) { pointsIntersected[indexIntersected++] = pointHit20; }

            // Equivalent to indexIntersected being 0.
            if (!(isHit01 || isHit12 || isHit20))
            {
                return false;
            }

            // Slot 0 holds the first hit found because the slots are filled in order; the loop
            // then keeps whichever hit is nearest the origin.
            point_of_intersection = pointsIntersected.First();

            for (int i = 1; i < indexIntersected; i++)
            {
                Vector3 pointHit = pointsIntersected[i];
                if (pointHit.distance(ray_origin) < point_of_intersection.distance(ray_origin))
                {
                    point_of_intersection = pointHit;
                }
            }

            return true;
        }

        private static double _point_line_distance(Vector3 point,
                                                   Vector3 a,
                                                   Vector3 b)
        {
            var a_to_b = b - a;
            var a_to_p = point - a;
            // The perpendicular distance equals the area of the parallelogram divided by the base
            // length. A zero-length segment divides by zero.
            return a_to_b.cross(a_to_p).length() / a_to_b.length();
        }

        public static bool ray_segment(Vector3 ray_origin,
                                       Vector3 ray_direction_normalized,
                                       Vector3 b1,
                                       Vector3 b2,
                                       out Vector3 point_of_intersection,
                                       double hit_eps = 1e-6)
        {
            point_of_intersection = Vector3.Invalid;

            var result = _ray_segment_closest_points2(ray_origin, ray_direction_normalized, b1, b2, out Vector3 point_on_ray, out Vector3 point_on_b, out bool is_parallel);

            if (is_parallel)
            {
                result = _ray_segment_assume_parallel(ray_origin,
                                                      ray_direction_normalized,
                                                      b1,
                                                      b2,
                                                      out point_of_intersection,
                                                      hit_eps);
                return result;
            }

            else if (!result)
            {
                return false;
            }

            // Closest points more than hit_eps apart mean the lines pass each other without
            // touching.
            if (!(point_on_ray.distance(point_on_b) < hit_eps))
            {
                return false;
            }

            point_of_intersection = point_on_ray;
            return true;
        }

        private static Vector3 _point_segment_closest_point(Vector3 point,
                                                            Vector3 a,
                                                            Vector3 b)
        {
            var a_to_p = point - a;
            var a_to_b = b - a;

            var a_to_b_length_squared = a_to_b.length_squared();
            // A degenerate segment falls back to its start point, which avoids dividing by zero.
            if (a_to_b_length_squared < 1e-20)
            {
                return a;
            }

            var alpha = a_to_b.dot(a_to_p) / a_to_b_length_squared;
            if (alpha <= 0)
            {
                return a;
            }

            if (alpha >= 1)
            {
                return b;
            }

            return a + a_to_b * alpha;
        }

        private static bool _ray_segment_closest_points(Vector3 ray_origin,
                                                        Vector3 ray_direction,
                                                        Vector3 b1,
                                                        Vector3 b2,
                                                        out Vector3 point_on_ray,
                                                        out Vector3 point_on_b,
                                                        out bool is_parallel)
        {
            double d_of (Vector3 m, Vector3 n, Vector3 o, Vector3 p) {
                return (m.x - n.x) * (o.x - p.x) + (m.y - n.y) * (o.y - p.y) + (m.z - n.z) * (o.z - p.z);
            }

            //based on https://stackoverflow.com/a/2317501
            //since we don't have a ray object, fake it
            Vector3 a1 = ray_origin;
            // The ray is treated as a segment 100 direction-lengths long; with a unit direction it
            // reaches 100 units.
            Vector3 a2 = ray_origin + 100 * ray_direction;

            double c_1 = d_of(a2, a1, a2, a1) * d_of(b2, b1, b2, b1) - d_of(b2, b1, a2, a1) * d_of(b2, b1, a2, a1);
            double c_2 = d_of(b2, b1, b2, b1);

            is_parallel = false;

            // A zero c_2 means a zero-length segment, which is also reported as parallel.
            if ((c_1.IsEqualTo(0, 1e-9)) || (c_2.IsEqualTo(0, 1e-9)))
            {
                point_on_ray = Vector3.Invalid;
                point_on_b = Vector3.Invalid;
                is_parallel = true;
                return false;
            }

            double t = ((d_of(a1, b1, b2, b1)) * (d_of(b2, b1, a2, a1)) - (d_of(a1, b1, a2, a1)) * (d_of(b2, b1, b2, b1))) / c_1;

            double s = (((d_of(a1, b1, b2, b1)) + t * (d_of(b2, b1, a2, a1)))) / c_2;

            // The clamp is applied after t is computed from the unclamped s, so the points are not
            // the exact closest pair when clamped.
            if (s < 0)
            {
                s = 0;
            }

            if (s > 1)
            {
                s = 1;
            }

            if (t < 0)
            {
                t = 0;
            }

            point_on_ray = a1 + t * (a2 - a1);
            point_on_b = b1 + s * (b2 - b1);
            return true;
        }

        //this function has serious limitations that should be addressed later if needed
        private static bool _ray_segment_closest_points2(Vector3 ray_origin,
                                                         Vector3 ray_direction_normalized,
                                                         Vector3 b1,
                                                         Vector3 b2,
                                                         out Vector3 point_on_ray,
                                                         out Vector3 point_on_b,
                                                         out bool is_parallel)
        {
            point_on_ray = Vector3.Invalid;
            point_on_b = Vector3.Invalid;
            is_parallel = false;

            //referenced http://geomalgorithms.com/a07-_distance.html

            Vector3 a1 = ray_origin;
            // da is 100 times the unit direction, so s in [0,1] spans 100 units of ray. sc is
            // clamped to at least 0, and can exceed 1.
            Vector3 da = (ray_origin + 100 * ray_direction_normalized) - a1;

            //segment
            Vector3 db = b2 - b1;
            Vector3 dc = a1 - b1;

            double a = da.dot(da);
            double b = da.dot(db);
            double c = db.dot(db);
            double d = da.dot(dc);
            double e = db.dot(dc);
            double denominator = a * c - b * b;
            double sD;
            double tD;

            double smallNumberEpsilon = 1e-15;

            // compute the line parameters of the two closest points
            if (denominator < smallNumberEpsilon)
            {
                // the lines are almost parallel
                is_parallel = true;
                return false;
            }

            sD = denominator;       // sc = sN / sD
            tD = denominator;       // tc = tN / tD

            // get the closest points on the infinite lines
            double sN = (b * e - c * d);
            double tN = (a * e - b * d);

            // Clamps the segment parameter to [0,1] and re-solves the ray parameter for that
            // endpoint, following the segment-segment case with the ray side clamped at its origin.
            if (sN < 0.0)
            {            // sc < 0 => the ray origin is the closest ray point
                sN = 0.0;
                tN = e;
                tD = c;
            }

            if (tN < 0.0)
            {            // tc < 0 => the t=0 edge is visible
                tN = 0.0;
                // recompute sc for this edge
                if (-d < 0.0)
                {
                    sN = 0.0;
                }
                else if (-d > a)
                {
                    sN = sD;
                }
                else
                {
                    sN = -d;
                    sD = a;
                }
            }
            else if (tN > tD)
            {      // tc > 1  => the t=1 edge is visible
                tN = tD;
                // recompute sc for this edge
                if ((-d + b) < 0.0)
                {
                    sN = 0;
                }
                else if ((-d + b) > a)
                {
                    sN = sD;
                }
                else
                {
                    sN = (-d + b);
                    sD = a;
                }
            }
            // finally do the division to get sc and tc
            //close numbers are counted as same
            double sc = Math.Abs(sN) < smallNumberEpsilon ? 0.0 : sN / sD;
            //close numbers are counted as same
            double tc = Math.Abs(tN) < smallNumberEpsilon ? 0.0 : tN / tD;

            point_on_ray = a1 + da * sc;
            point_on_b = b1 + db * tc;
            return true;
        }

        /// <summary>
        /// Determines the intersection of two triangles, each given by its vertex indices into its
        /// own point list.
        /// </summary>
        /// <param name="t0">first triangle</param>
        /// <param name="pts0">points of the first triangle</param>
        /// <param name="t1">second triangle</param>
        /// <param name="pts1">points of the second triangle</param>
        /// <param name="intersections">the end points of the intersection segment (one point when the
        /// triangles only touch); for coplanar triangles, the edge crossings and the vertices lying in
        /// the other triangle</param>
        /// <param name="infinite_collinear">true when the triangles are coplanar, so they meet in an
        /// area rather than a segment</param>
        /// <param name="epsilon">numerical error tolerance, relative to the size of the triangles</param>
        /// <returns>True if the triangles intersect or touch.</returns>
        public static bool triangle_and_triangle(IndexTriangle t0, IList<Point3D> pts0,
                                                 IndexTriangle t1, IList<Point3D> pts1,
                                                 out List<Point3D> intersections,
                                                 out bool infinite_collinear,
                                                 double epsilon = 1e-9)
        {
            intersections = new List<Point3D>();
            infinite_collinear = false;

            var a = new[] { _to_vector(pts0[t0.V1]), _to_vector(pts0[t0.V2]), _to_vector(pts0[t0.V3]) };
            var b = new[] { _to_vector(pts1[t1.V1]), _to_vector(pts1[t1.V2]), _to_vector(pts1[t1.V3]) };

            var na = (a[1] - a[0]).cross(a[2] - a[0]);
            var nb = (b[1] - b[0]).cross(b[2] - b[0]);
            // Degenerate triangles have no plane and are treated as not intersecting.
            if (na.length() == 0 || nb.length() == 0)
            {
                return false;
            }
            na = na.normalized();
            nb = nb.normalized();

            double scale = 1.0;
            foreach (var v in a.Concat(b))
            {
                scale = Math.Max(scale, Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z))));
            }
            double eps = epsilon * scale;

            // Signed distances of each triangle's vertices to the other's plane; a triangle wholly
            // on one side cannot meet the other.
            var db = b.Select(v => _snap(na.dot(v - a[0]), eps)).ToArray();
            if (db.All(d => d > 0) || db.All(d => d < 0))
            {
                return false;
            }
            var da = a.Select(v => _snap(nb.dot(v - b[0]), eps)).ToArray();
            if (da.All(d => d > 0) || da.All(d => d < 0))
            {
                return false;
            }

            if (da.All(d => d == 0))
            {
                infinite_collinear = true;
                return _coplanar_triangles(a, b, na, eps, intersections);
            }

            // Both triangles cut the line where the planes meet; they intersect where the two cuts
            // overlap on it.
            var direction = na.cross(nb);
            var cut_a = _plane_cut(a, da);
            var cut_b = _plane_cut(b, db);
            if (cut_a.Count == 0 || cut_b.Count == 0)
            {
                return false;
            }

            var sa = cut_a.Select(p => direction.dot(p)).ToArray();
            var sb = cut_b.Select(p => direction.dot(p)).ToArray();
            double lo = Math.Max(sa.Min(), sb.Min());
            double hi = Math.Min(sa.Max(), sb.Max());
            if (lo > hi + eps)
            {
                return false;
            }
            hi = Math.Max(lo, hi);

            intersections.Add(_to_point(_point_on_cut(cut_a, sa, lo)));
            if (hi - lo > eps)
            {
                intersections.Add(_to_point(_point_on_cut(cut_a, sa, hi)));
            }
            return true;
        }

        private static Vector3 _to_vector(Point3D p) => new Vector3(p.X, p.Y, p.Z);

        private static Point3D _to_point(Vector3 v) => new Point3D(v.x, v.y, v.z);

        private static double _snap(double d, double eps) => Math.Abs(d) <= eps ? 0.0 : d;

        /// <summary>
        /// Points where the triangle meets a plane, from the signed distances of its vertices:
        /// vertices on the plane and edge crossings.
        /// </summary>
        private static List<Vector3> _plane_cut(Vector3[] v, double[] d)
        {
            var cut = new List<Vector3>(3);
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                if (d[i] == 0)
                {
                    cut.Add(v[i]);
                }
                if (d[i] * d[j] < 0)
                {
                    cut.Add(v[i] + (v[j] - v[i]) * (d[i] / (d[i] - d[j])));
                }
            }
            return cut;
        }

        /// <summary>
        /// The point of the cut (a segment on the planes' common line) at parameter s along the line.
        /// </summary>
        private static Vector3 _point_on_cut(List<Vector3> cut, double[] s, double at)
        {
            int i0 = Array.IndexOf(s, s.Min());
            int i1 = Array.IndexOf(s, s.Max());
            double span = s[i1] - s[i0];
            if (span == 0)
            {
                return cut[i0];
            }
            return cut[i0] + (cut[i1] - cut[i0]) * ((at - s[i0]) / span);
        }

        /// <summary>
        /// Overlap of two coplanar triangles, tested in the coordinate plane the normal is most
        /// perpendicular to: edge crossings and vertices inside the other triangle.
        /// </summary>
        private static bool _coplanar_triangles(Vector3[] a, Vector3[] b, Vector3 normal, double eps, List<Point3D> intersections)
        {
            double ax = Math.Abs(normal.x), ay = Math.Abs(normal.y), az = Math.Abs(normal.z);
            Func<Vector3, (double u, double v)> flat;
            if (ax >= ay && ax >= az)
            {
                flat = p => (p.y, p.z);
            }
            else if (ay >= az)
            {
                flat = p => (p.x, p.z);
            }
            else
            {
                flat = p => (p.x, p.y);
            }

            var a2 = a.Select(flat).ToArray();
            var b2 = b.Select(flat).ToArray();

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (_segments_2d(a2[i], a2[(i + 1) % 3], b2[j], b2[(j + 1) % 3], eps, out double t))
                    {
                        intersections.Add(_to_point(a[i] + (a[(i + 1) % 3] - a[i]) * t));
                    }
                }
            }
            for (int i = 0; i < 3; i++)
            {
                if (_inside_2d(a2[i], b2, eps))
                {
                    intersections.Add(_to_point(a[i]));
                }
                if (_inside_2d(b2[i], a2, eps))
                {
                    intersections.Add(_to_point(b[i]));
                }
            }
            return intersections.Count > 0;
        }

        private static double _cross_2d((double u, double v) o, (double u, double v) p, (double u, double v) q)
            => (p.u - o.u) * (q.v - o.v) - (p.v - o.v) * (q.u - o.u);

        /// <summary>
        /// Whether the 2D segments p0-p1 and q0-q1 cross or touch; t is the parameter of the
        /// crossing on p0-p1.
        /// </summary>
        private static bool _segments_2d((double u, double v) p0, (double u, double v) p1,
                                         (double u, double v) q0, (double u, double v) q1,
                                         double eps, out double t)
        {
            t = double.NaN;
            double ru = p1.u - p0.u, rv = p1.v - p0.v;
            double su = q1.u - q0.u, sv = q1.v - q0.v;
            double denom = ru * sv - rv * su;
            // Parallel (also collinear) edges are left to the vertex containment tests.
            if (Math.Abs(denom) <= eps * eps)
            {
                return false;
            }
            double qpu = q0.u - p0.u, qpv = q0.v - p0.v;
            double tp = (qpu * sv - qpv * su) / denom;
            double tq = (qpu * rv - qpv * ru) / denom;
            double lp = Math.Sqrt(ru * ru + rv * rv), lq = Math.Sqrt(su * su + sv * sv);
            if (tp * lp < -eps || (tp - 1) * lp > eps || tq * lq < -eps || (tq - 1) * lq > eps)
            {
                return false;
            }
            t = Math.Min(1.0, Math.Max(0.0, tp));
            return true;
        }

        /// <summary>
        /// Whether the 2D point lies in the triangle, boundary included, whatever its winding.
        /// </summary>
        private static bool _inside_2d((double u, double v) p, (double u, double v)[] tri, double eps)
        {
            double area = _cross_2d(tri[0], tri[1], tri[2]);
            if (area == 0)
            {
                return false;
            }
            double sign = Math.Sign(area);
            double tol = eps * Math.Sqrt(Math.Abs(area));
            for (int i = 0; i < 3; i++)
            {
                if (sign * _cross_2d(tri[i], tri[(i + 1) % 3], p) < -tol)
                {
                    return false;
                }
            }
            return true;
        }

        // ray_segment_assume_parallel returns True when the ray is collinear to the triangle
        public static bool _ray_segment_assume_parallel(Vector3 ray_origin,
                                                        Vector3 ray_direction,
                                                        Vector3 a,
                                                        Vector3 b,
                                                        out Vector3 point_of_intersection,
                                                        double hit_eps = 1e-6)
        {
            point_of_intersection = Vector3.Invalid;

            // For parallel lines, the origin's distance to the segment's line decides whether they
            // overlap.
            var distance = _point_line_distance(ray_origin, a, b);

            //we are parallel but none of the points are on the line
            if (distance >= hit_eps)
            {
                return false;
            }

            //the ray might actually be intersecting infront/behind a segment.
            //finding closest point on line segment from a point
            var point_on_segment = _point_segment_closest_point(ray_origin, a, b);

            //the segment lies behind the ray origin
            if ((point_on_segment - ray_origin).dot(ray_direction) < 0 - hit_eps)
            {
                return false;
            }

            point_of_intersection = point_on_segment;
            return true;
        }
    }
}
