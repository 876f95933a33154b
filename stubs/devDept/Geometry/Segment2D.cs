// Stand-in for devDept.Geometry.Segment2D (outside library not served by any registry):
// the straight piece from P0 to P1 in the plane; parameters t run from 0 at P0 to 1 at P1.
using System;

namespace devDept.Geometry
{
    public class Segment2D : ICloneable
    {
        public Point2D P0 { get; set; }
        public Point2D P1 { get; set; }

        public Segment2D() : this(Point2D.Origin, Point2D.Origin) { }

        public Segment2D(Point2D p0, Point2D p1)
        {
            P0 = p0;
            P1 = p1;
        }

        public Segment2D(double x0, double y0, double x1, double y1) : this(new Point2D(x0, y0), new Point2D(x1, y1)) { }

        public double Length => P0.DistanceTo(P1);

        public Point2D MidPoint => new Point2D((P0.X + P1.X) / 2, (P0.Y + P1.Y) / 2);

        /// <summary>The point at parameter t (0 = P0, 1 = P1).</summary>
        public Point2D PointAt(double t) => new Point2D(P0.X + (P1.X - P0.X) * t, P0.Y + (P1.Y - P0.Y) * t);

        /// <summary>The parameter of the foot of the perpendicular from the point to the (infinite) line; 0 at P0, 1 at P1.</summary>
        public double Project(Point2D point)
        {
            var d = new Vector2D(P0, P1);
            double len2 = Vector2D.Dot(d, d);
            return len2 == 0 ? 0 : Vector2D.Dot(new Vector2D(P0, point), d) / len2;
        }

        /// <summary>The parameter (0 at P0, 1 at P1) of the segment's point nearest to <paramref name="point"/>.</summary>
        public double ClosestPointTo(Point2D point) => Math.Max(0, Math.Min(1, Project(point)));

        /// <summary>The distance from the point to the nearest point of the segment.</summary>
        public double DistanceTo(Point2D point)
        {
            double t = Math.Max(0, Math.Min(1, Project(point)));
            return PointAt(t).DistanceTo(point);
        }

        public object Clone() => new Segment2D((Point2D)P0.Clone(), (Point2D)P1.Clone());

        /// <summary>True when both segments lie on one line (within 1e-9 of it, relative to their lengths).</summary>
        public static bool AreCollinear(Segment2D a, Segment2D b)
        {
            var d = new Vector2D(a.P0, a.P1);
            double len = d.Length;
            if (len == 0)
            {
                return false;
            }
            double tol = 1e-9 * Math.Max(len, b.Length);
            return Math.Abs(Vector2D.Cross(d, new Vector2D(a.P0, b.P0))) / len <= tol
                && Math.Abs(Vector2D.Cross(d, new Vector2D(a.P0, b.P1))) / len <= tol;
        }

        /// <summary>The crossing point of the two infinite lines; false (and null) when they are parallel.</summary>
        public static bool IntersectionLine(Segment2D a, Segment2D b, out Point2D intersection)
        {
            intersection = null;
            Vector2D d1 = new Vector2D(a.P0, a.P1), d2 = new Vector2D(b.P0, b.P1), ab = new Vector2D(a.P0, b.P0);
            double denom = Vector2D.Cross(d1, d2);
            if (denom == 0)
            {
                return false;
            }
            double s = Vector2D.Cross(ab, d2) / denom;
            intersection = a.PointAt(s);
            return true;
        }

        /// <summary>
        /// How the two segments meet, within <paramref name="tolerance"/> of their ends.
        /// Intersecting: one common point in <paramref name="pt0"/> (pt1 null). Overlapping: collinear
        /// and sharing the piece from <paramref name="pt0"/> to <paramref name="pt1"/>. NoIntersection: both null.
        /// </summary>
        public static segmentIntersectionType Intersection(Segment2D a, Segment2D b, out Point2D pt0, out Point2D pt1, double tolerance)
        {
            pt0 = null;
            pt1 = null;
            Vector2D d1 = new Vector2D(a.P0, a.P1), d2 = new Vector2D(b.P0, b.P1), ab = new Vector2D(a.P0, b.P0);
            double len1 = d1.Length, len2 = d2.Length;
            double denom = Vector2D.Cross(d1, d2);
            if (len1 == 0 || len2 == 0)
            {
                return segmentIntersectionType.NoIntersection;
            }
            if (Math.Abs(denom) <= 1e-12 * len1 * len2)
            {
                // Parallel: overlapping only when on one line.
                if (Math.Abs(Vector2D.Cross(d1, ab)) / len1 > tolerance)
                {
                    return segmentIntersectionType.NoIntersection;
                }
                double t0 = a.Project(b.P0), t1 = a.Project(b.P1);
                double lo = Math.Max(0, Math.Min(t0, t1)), hi = Math.Min(1, Math.Max(t0, t1));
                double tolT = tolerance / len1;
                if (hi < lo - tolT)
                {
                    return segmentIntersectionType.NoIntersection;
                }
                if (hi - lo <= tolT)
                {
                    pt0 = a.PointAt(Math.Max(0, Math.Min(1, (lo + hi) / 2)));
                    return segmentIntersectionType.Intersecting;
                }
                pt0 = a.PointAt(lo);
                pt1 = a.PointAt(hi);
                return segmentIntersectionType.Overlapping;
            }
            double s = Vector2D.Cross(ab, d2) / denom;
            double t = Vector2D.Cross(ab, d1) / denom;
            double tolS = tolerance / len1, tolU = tolerance / len2;
            if (s < -tolS || s > 1 + tolS || t < -tolU || t > 1 + tolU)
            {
                return segmentIntersectionType.NoIntersection;
            }
            pt0 = a.PointAt(s);
            return segmentIntersectionType.Intersecting;
        }

        public override string ToString() => string.Format("{0} - {1}", P0, P1);
    }
}
