// Stand-in for devDept.Geometry.Segment3D (outside library not served by any registry):
// the straight piece from P0 to P1; parameters t run from 0 at P0 to 1 at P1.
using System;

namespace devDept.Geometry
{
    public class Segment3D : ICloneable
    {
        public Point3D P0 { get; set; }
        public Point3D P1 { get; set; }

        public Segment3D() : this(Point3D.Origin, Point3D.Origin) { }

        public Segment3D(Point3D p0, Point3D p1)
        {
            P0 = p0;
            P1 = p1;
        }

        /// <summary>The segment from the world origin to the tip of <paramref name="vector"/>.</summary>
        public Segment3D(Vector3D vector) : this(Point3D.Origin, vector.AsPoint) { }

        public Segment3D(double x0, double y0, double z0, double x1, double y1, double z1)
            : this(new Point3D(x0, y0, z0), new Point3D(x1, y1, z1)) { }

        public double Length => P0.DistanceTo(P1);

        public Point3D MidPoint => new Point3D((P0.X + P1.X) / 2, (P0.Y + P1.Y) / 2, (P0.Z + P1.Z) / 2);

        /// <summary>The unit vector from P0 to P1.</summary>
        public Vector3D Direction
        {
            get
            {
                var d = new Vector3D(P0, P1);
                d.Normalize();
                return d;
            }
        }

        /// <summary>The point at parameter t (0 = P0, 1 = P1).</summary>
        public Point3D PointAt(double t) => P0 + new Vector3D(P0, P1) * t;

        /// <summary>The parameter of the foot of the perpendicular from the point to the (infinite) line; 0 at P0, 1 at P1.</summary>
        public double Project(Point3D point)
        {
            var d = new Vector3D(P0, P1);
            double len2 = Vector3D.Dot(d, d);
            return len2 == 0 ? 0 : Vector3D.Dot(new Vector3D(P0, point), d) / len2;
        }

        /// <summary>The parameter (0 at P0, 1 at P1) of the segment's point nearest to <paramref name="point"/>.</summary>
        public double ClosestPointTo(Point3D point) => Math.Max(0, Math.Min(1, Project(point)));

        /// <summary>True when both ends are the same point.</summary>
        public bool IsPoint => P0.Equals(P1);

        /// <summary>
        /// Where the segment crosses the triangle p1, p2, p3 (ends and edges included); false when
        /// it misses it or lies in its plane.
        /// </summary>
        public bool IntersectWith(Point3D p1, Point3D p2, Point3D p3, out Point3D intersection)
        {
            intersection = null;
            var e1 = new Vector3D(p1, p2);
            var e2 = new Vector3D(p1, p3);
            var dir = new Vector3D(P0, P1);
            Vector3D h = Vector3D.Cross(dir, e2);
            double a = Vector3D.Dot(e1, h);
            if (Math.Abs(a) <= 1e-14 * e1.Length * e2.Length * dir.Length)
            {
                return false;
            }
            var s = new Vector3D(p1, P0);
            double u = Vector3D.Dot(s, h) / a;
            Vector3D q = Vector3D.Cross(s, e1);
            double v = Vector3D.Dot(dir, q) / a;
            double t = Vector3D.Dot(e2, q) / a;
            const double eps = 1e-12;
            if (u < -eps || v < -eps || u + v > 1 + eps || t < -eps || t > 1 + eps)
            {
                return false;
            }
            intersection = PointAt(t);
            return true;
        }

        /// <summary>The distance from the point to the nearest point of the segment.</summary>
        public double DistanceTo(Point3D point)
        {
            double t = Math.Max(0, Math.Min(1, Project(point)));
            return PointAt(t).DistanceTo(point);
        }

        public void TransformBy(Transformation transformation)
        {
            P0.TransformBy(transformation);
            P1.TransformBy(transformation);
        }

        public object Clone() => new Segment3D((Point3D)P0.Clone(), (Point3D)P1.Clone());

        /// <summary>True when both segments lie on one line (within 1e-9 of it, relative to their lengths).</summary>
        public static bool AreCollinear(Segment3D a, Segment3D b)
        {
            var d = new Vector3D(a.P0, a.P1);
            double len = d.Length;
            if (len == 0)
            {
                return false;
            }
            double tol = 1e-9 * Math.Max(len, b.Length);
            return Vector3D.Cross(d, new Vector3D(a.P0, b.P0)).Length / len <= tol
                && Vector3D.Cross(d, new Vector3D(a.P0, b.P1)).Length / len <= tol;
        }

        /// <summary>
        /// The nearest points of the two segments (or of their lines when <paramref name="infinite"/>):
        /// <paramref name="pa"/> on <paramref name="a"/> and <paramref name="pb"/> on <paramref name="b"/>.
        /// False, with both null, when the lines are parallel.
        /// </summary>
        public static bool Intersection(Segment3D a, Segment3D b, bool infinite, out Point3D pa, out Point3D pb)
        {
            pa = null;
            pb = null;
            Vector3D d1 = new Vector3D(a.P0, a.P1), d2 = new Vector3D(b.P0, b.P1), r = new Vector3D(b.P0, a.P0);
            double aa = Vector3D.Dot(d1, d1), ee = Vector3D.Dot(d2, d2), bb = Vector3D.Dot(d1, d2);
            double cc = Vector3D.Dot(d1, r), ff = Vector3D.Dot(d2, r);
            double denom = aa * ee - bb * bb;
            if (aa == 0 || ee == 0 || Math.Abs(denom) <= 1e-12 * aa * ee)
            {
                return false;
            }
            double s = (bb * ff - cc * ee) / denom;
            double t = (aa * ff - bb * cc) / denom;
            if (!infinite)
            {
                s = Math.Max(0, Math.Min(1, s));
                t = Math.Max(0, Math.Min(1, (bb * s + ff) / ee));
                s = Math.Max(0, Math.Min(1, (bb * t - cc) / aa));
            }
            pa = a.PointAt(s);
            pb = b.PointAt(t);
            return true;
        }

        public override string ToString() => string.Format("{0} - {1}", P0, P1);
    }
}
