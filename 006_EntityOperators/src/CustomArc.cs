using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EyeshotExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EntityOperators
{
    /// <summary>
    /// Three-point arc helpers, plus conversion of an arc to a point list on a plane.
    /// </summary>
    public static class CustomArc
    {
        /// <summary>
        /// Sometime Eyeshot refuses to make an Arc when given three points, this function works around this problem by
        /// first checking that the arc's centre can be found and returning null if the Arc can't be made.
        /// </summary>
        public static Entity ThreePoint(Point3D a, Point3D b, Point3D c, Plane plane = null)
        {
            Entity arc = null;

            // CentreArc is checked first because the Arc constructor may throw for points with no
            // usable centre. Any exception that remains still yields null.
            if(CentreArc(a, b, c, plane) != null)
            {
                try
                {
                    arc = new Arc(a, b, c, false);
                }
                catch { }
            }
            
            return arc;
        }

        /// <summary>
        /// Given three points determine the centre. If the three points are collinear and a plane is given, the midpoint of the first or the second pair of points is returned instead.
        /// </summary>
        public static Point3D CentreArc(Point3D a, Point3D b, Point3D c, Plane plane = null, double tol = 1e-6)
        {
            Point3D centre_point = null;

            if (a == null || b == null || c == null)
            {
                return centre_point;
            }

            // The centre is where the perpendicular bisectors of ab and bc meet within the plane
            // of the three points.
            Vector3D v1 = new Vector3D(a, b);
            Vector3D v2 = new Vector3D(b, c);

            double v1_length = v1.Length;
            double v2_length = v2.Length;

            // Null is returned only when both edges are shorter than tol. A single repeated point
            // falls through to the collinear branch below.
            if (v1_length < tol && v2_length < tol)
            {
                return centre_point;
            }

            Point3D pa = (a + b) / 2;

            v1.Normalize();

            Point3D pb = (b + c) / 2;

            v2.Normalize();

            Vector3D va = null;
            Vector3D vb = null;

            Vector3D vn = Vector3D.Cross(v1, v2);

            vn.Normalize();

            // When the points are collinear, the cross product is zero and no bisector direction
            // exists. Normalizing zero is assumed to leave length 0, which skips this block.
            if (vn.Length > 0)
            {
                va = Vector3D.Cross(v1, vn);
                vb = Vector3D.Cross(v2, vn);
            }

            Point3D cara = null;
            Point3D carb = null;

            if (va != null && vb != null)
            {
                Segment3D segment_a = new Segment3D(pa, pa + va);
                Segment3D segment_b = new Segment3D(pb, pb + vb);

                Segment3D.Intersection(segment_a, segment_b, true, out cara, out carb);
            }

            if (cara != null && carb != null)
            {
                // The two closest points of the bisector lines must agree within 1e-4, a fixed
                // value independent of tol. Otherwise no centre is returned.
                if (cara.GetPointsDistance(carb) < 1.0e-4)
                {
                    centre_point = cara;
                }

                // if the two intersections are not very close the geometry is invalid possibly because the three points are nearly collinear
            }
            else if ((Math.Abs(v1_length - v2_length) < tol || v1_length * v2_length < tol) && plane != null)
            {
                // The three points are collinear or nearly so
                centre_point = v1_length > 0 ? pa : pb;
            }

            return centre_point;
        }

        /// <summary>
        /// True if given points has clockwise order, not meaningful for degenerating points - i.e. where a = b = c or collinear points - then returns false. The Point2D is a Z projection of simple Point3D with only x and y coordinates.
        /// </summary>
        public static bool Clockwise(Point2D a, Point2D b, Point2D c)
        {

            bool clockwise = false;

            if (a != null && b != null && c != null)
            {
                Vector2D v1 = new Vector2D(a, b);
                Vector2D v2 = new Vector2D(b, c);

                v1.Normalize();
                v2.Normalize();

                Vector3D v3 = Vector3D.Cross(new Vector3D(v1.X, v1.Y, 0), new Vector3D(v2.X, v2.Y, 0));
                
                v3.Normalize();

                // A Z of exactly zero, from collinear or coincident points, leaves the result
                // false.
                if(Math.Abs(v3.Z) > 0)
                {
                    clockwise = v3.Z > 0;
                }
            }

            return clockwise;
        }

        /// <summary>
        /// The arc make from given three points and their centre.
        /// </summary>
        /// <returns>Returns LinearPath's set of points comprising the interpolated Arc.</returns>
        public static List<Point3D> DiscretizedArc(Point3D start, Point3D mid, Point3D end, Plane plane, int n_segments)
        {
            List<Point3D> interpolated = null;

            Point3D centre = null;

            if (start != null && mid != null && end != null && plane != null)
            {
                centre = CentreArc(start, mid, end, plane);
                n_segments = n_segments > 1 ? n_segments : 2;
            }

            if (centre != null)
            {
                // check ordering of projected points in the plane
                Point2D _start = plane.Project(start);
                Point2D _mid = plane.Project(mid);
                Point2D _end = plane.Project(end);
                Point2D _centre = plane.Project(centre);

                Vector2D v0 = new Vector2D(_centre, _start);
                v0.Normalize();

                Vector2D vn = new Vector2D(_centre, _end);
                vn.Normalize();

                bool clockwise = CustomArc.Clockwise(_start, _mid, _end);

                double start_angle = Math.Atan2(v0.Y, v0.X);
                double end_angle = Math.Atan2(vn.Y, vn.X);

                double radius = start.GetPointsDistance(centre);

                // The end angle is shifted by 2π so that the sweep always runs in the direction
                // given by Clockwise. For example, with start at 3 rad, end at -3 rad and
                // clockwise true, end becomes about 3.28 rad, a sweep of about +0.28 rad.
                end_angle = clockwise && end_angle <= start_angle? end_angle + 2 * Math.PI : end_angle;
                end_angle = !clockwise && end_angle >= start_angle ? end_angle - 2 * Math.PI : end_angle;

                double d_angle = (end_angle - start_angle) / n_segments;

                if (Math.Abs(d_angle) > 0 && radius > 0)
                {
                    interpolated = new List<Point3D>();

                    interpolated.Add(start);

                    for (int i = 0; i < n_segments; i++)
                    {
                        start_angle += d_angle;

                        Point2D v3 = new Point2D(Math.Cos(start_angle), Math.Sin(start_angle));
                        // Points are rebuilt from plane.AxisX and AxisY, while the angles came
                        // from plane.Project. Both must use the same plane axes.
                        Point3D pi = v3.X * plane.AxisX + v3.Y * plane.AxisY;

                        pi *= radius;

                        pi += centre;

                        interpolated.Add(pi);
                    }
                }
            }

            return interpolated;
        }

        /// <summary>
        /// Various ways to control the obtained linear arc: by number of segments or by chord length. The parameter is a tuple of (int, double): the int for the number of segments, the double for the chord length. If both of them are provided the number of segments takes precedence. 
        /// </summary>
        public static List<Point3D> DiscretizedArc(Point3D start, Point3D mid, Point3D end, Plane plane, object segments)
        {
            List<Point3D> interpolated = null;

            Point3D centre = null;

            if (start != null && mid != null && end != null && plane != null)
            {
                centre = CentreArc(start, mid, end, plane);

                if(plane != null)
                {
                    // The plane is realigned before projection. The points are then rebuilt on
                    // this aligned plane, not on the caller's plane.
                    plane = Guide.PlaneAlign(plane);
                }
            }

            if (centre != null)
            {
                // check ordering of projected points in the plane
                Point2D _start = plane.Project(start);
                Point2D _mid = plane.Project(mid);
                Point2D _end = plane.Project(end);
                Point2D _centre = plane.Project(centre);

                Vector2D v0 = new Vector2D(_centre, _start);
                v0.Normalize();

                Vector2D vn = new Vector2D(_centre, _end);
                vn.Normalize();

                bool clockwise = Clockwise(_start, _mid, _end);

                double start_angle = Math.Atan2(v0.Y, v0.X);
                double end_angle = Math.Atan2(vn.Y, vn.X);

                double radius = start.GetPointsDistance(centre);

                end_angle = clockwise && end_angle <= start_angle ? end_angle + 2 * Math.PI : end_angle;
                end_angle = !clockwise && end_angle >= start_angle ? end_angle - 2 * Math.PI : end_angle;

                int n_segments = 2;

                Tuple<int, double> discretization_parameters = null;

                if (segments is Tuple<int, double>)
                {
                    discretization_parameters = segments as Tuple<int, double>;
                }

                if (discretization_parameters != null)
                {
                    if (discretization_parameters.Item1 > 0)
                    {
                        n_segments = discretization_parameters.Item1;
                    }
                    else if (discretization_parameters.Item2 > 0)
                    {
                        // Segment count is sweep·radius/chord, which is arc length divided by
                        // chord length. For example, a half circle (π) of radius 10
                        // with chord 1 gives 31. The result is clamped to at least 2 below.
                        n_segments = (int)Math.Round(Math.Abs(end_angle - start_angle) * radius / (discretization_parameters.Item2));
                    }
                }

                if (n_segments < 2)
                {
                    n_segments = 2;
                }

                double d_angle = (end_angle - start_angle) / n_segments;

                if (Math.Abs(d_angle) > 0 && radius > 0)
                {
                    interpolated = new List<Point3D>();

                    interpolated.Add(start);

                    for (int i = 0; i < n_segments; i++)
                    {
                        start_angle += d_angle;

                        Point2D v3 = new Point2D(Math.Cos(start_angle), Math.Sin(start_angle));
                        Point3D pi = v3.X * plane.AxisX + v3.Y * plane.AxisY;

                        pi *= radius;

                        pi += centre;

                        interpolated.Add(pi);
                    }
                }
            }

            return interpolated;
        }
    }
}
