using System;
using System.Linq;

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
            // NaN weights; every NaN comparison is false, so the test returns true.
            var denom = n.dot(n);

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
            // da is 100 times the unit direction, so s in [0,1] spans 100 units of ray. sc is only
            // clamped to at least 0 when the edge case applies, and can exceed 1.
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
            // endpoint, following the segment-segment case with only the segment side clamped.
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
