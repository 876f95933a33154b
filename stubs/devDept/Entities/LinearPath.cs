// Stand-in for devDept.Eyeshot.Entities.LinearPath (outside library not served by any registry): a polyline
// entity through its vertices; its parameter is the length along it from the first vertex (domain [0, length]).
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class LinearPath : Entity, ICurve
    {
        public LinearPath() : this(new Point3D[0]) { }

        /// <summary>A path of the given number of vertices, all null until set.</summary>
        public LinearPath(int vertexCount) : base(entityNatureType.Linear)
        {
            Vertices = new Point3D[vertexCount];
        }

        /// <summary>A path through the points; an array is kept as it is, another list is copied.</summary>
        public LinearPath(IList<Point3D> points) : base(entityNatureType.Linear)
        {
            Vertices = points as Point3D[] ?? points.ToArray();
            UpdateBoundingBox(null);
        }

        public LinearPath(params Point3D[] points) : this((IList<Point3D>)points) { }

        /// <summary>A path through the plane's points at the given plane coordinates.</summary>
        public LinearPath(Plane plane, IList<Point2D> points) : this(points.Select(p => plane.PointAt(p.X, p.Y)).ToArray()) { }

        /// <summary>Copy constructor.</summary>
        public LinearPath(LinearPath another) : base(another) { }

        #region ICurve

        public Point3D StartPoint => Vertices[0];

        public Point3D EndPoint => Vertices[Vertices.Length - 1];

        public Vector3D StartTangent => SegmentDirection(0);

        public Vector3D EndTangent => SegmentDirection(Vertices.Length - 2);

        public Interval Domain => new Interval(0, Length());

        public bool IsClosed => Vertices != null && Vertices.Length > 2 && Vertices[0] == Vertices[Vertices.Length - 1];

        public double Length() => PolylineLength(Vertices);

        public Point3D PointAt(double t) => PointAtLength(Vertices, t);

        public Vector3D TangentAt(double t) => SegmentDirection(SegmentAtLength(Vertices, t));

        public bool Project(Point3D point, out double t)
        {
            bool inside = ClosestLength(Vertices, point, out t);
            return inside || IsClosed;
        }

        public bool ClosestPointTo(Point3D point, out double t)
        {
            ClosestLength(Vertices, point, out t);
            return true;
        }

        public bool GetParamFromLength(double length, out double t)
        {
            t = length;
            return length >= 0 && length <= Length();
        }

        public bool GetLengthFromParam(double t, out double length)
        {
            length = t;
            return t >= 0 && t <= Length();
        }

        public Point3D[] GetPointsByLength(double length) => PointsByLength(Vertices, length);

        /// <summary>Each segment divided every given length, its ends kept.</summary>
        public Point3D[] GetPointsByLengthPerSegment(double length)
        {
            var points = new List<Point3D>();
            for (int i = 0; i + 1 < Vertices.Length; i++)
            {
                Point3D[] segment = PointsByLength(new[] { Vertices[i], Vertices[i + 1] }, length);
                points.AddRange(i == 0 ? segment : segment.Skip(1));
            }
            if (points.Count == 0 && Vertices.Length > 0)
                points.Add((Point3D)Vertices[0].Clone());
            return points.ToArray();
        }

        public ICurve[] GetIndividualCurves() => new ICurve[] { this };

        public bool IsPlanar(double tolerance, out Plane plane) => FitsPlane(Vertices, tolerance, out plane);

        public bool IsLinear(double tolerance, out Segment3D segment)
        {
            segment = null;
            if (Vertices == null || Vertices.Length < 2)
                return false;
            Point3D a = Vertices[0], b = Vertices[Vertices.Length - 1];
            if (a == b)
            {
                int far = Enumerable.Range(0, Vertices.Length).OrderByDescending(i => Vertices[i].DistanceTo(a)).First();
                b = Vertices[far];
            }
            if (Vertices.Any(p => SegmentDistance(a, b, p) > tolerance))
                return false;
            segment = new Segment3D((Point3D)a.Clone(), (Point3D)b.Clone());
            return a != b;
        }

        public void Reverse()
        {
            Array.Reverse(Vertices);
        }

        public bool SubCurve(double t0, double t1, out ICurve curve)
        {
            Point3D[] points = SubPolyline(Vertices, t0, t1);
            curve = new LinearPath(points);
            return points.Length > 1 && t0 != t1;
        }

        public bool SplitBy(IList<Point3D> points, ref ICurve[] pieces) => Curve.SplitAt(this, points, ref pieces);

        public bool SplitBy(Point3D point, out ICurve lower, out ICurve upper)
        {
            double t;
            ClosestPointTo(point, out t);
            double length = Length();
            lower = new LinearPath(SubPolyline(Vertices, 0, t));
            upper = new LinearPath(SubPolyline(Vertices, t, length));
            return t > 0 && t < length;
        }

        /// <summary>
        /// Each segment moved sideways (to the right of its direction seen from the normal's tip for a positive amount),
        /// neighbours joined at the meeting point of their offset lines.
        /// </summary>
        public ICurve Offset(double amount, Vector3D planeNormal, double tolerance, bool extendAndTrim)
        {
            return new LinearPath(OffsetPolyline(Vertices, amount, planeNormal));
        }

        public Curve GetNurbsForm()
        {
            var knots = new List<double> { 0 };
            double s = 0;
            knots.Add(0);
            for (int i = 1; i < Vertices.Length; i++)
            {
                s += Vertices[i - 1].DistanceTo(Vertices[i]);
                knots.Add(s);
            }
            knots.Add(s);
            return new Curve(1, knots.ToArray(), Vertices.Select(p => new Point4D(p.X, p.Y, p.Z, 1)).ToArray());
        }

        #endregion

        #region Polyline queries

        /// <summary>The unit direction of segment i (from vertex i to vertex i + 1), the end segments for indices beyond them.</summary>
        private Vector3D SegmentDirection(int segmentIndex)
        {
            if (Vertices == null || Vertices.Length < 2)
                return new Vector3D(0, 0, 0);
            segmentIndex = Math.Max(0, Math.Min(Vertices.Length - 2, segmentIndex));
            Vector3D d = Vertices[segmentIndex + 1] - Vertices[segmentIndex];
            if (!d.IsZero)
                d.Normalize();
            return d;
        }

        /// <summary>Whether the path turns clockwise seen from the tip of the plane's normal.</summary>
        public bool IsOrientedClockwise(Plane plane) => IsOrientedClockwise(plane.AxisZ);

        /// <summary>Whether the path turns clockwise seen from the tip of the vector.</summary>
        public bool IsOrientedClockwise(Vector3D viewDirection)
        {
            return Vector3D.Dot(NewellNormal(Vertices), viewDirection) < 0;
        }

        /// <summary>
        /// The ribbon swept by moving the path along the vector: two triangles for each segment. A closed path's
        /// ribbon is not capped.
        /// </summary>
        public Mesh ExtrudeAsMesh(Vector3D amount, double tolerance, Mesh.natureType nature)
        {
            int n = Vertices.Length;
            var vertices = new List<Point3D>(Vertices.Select(p => (Point3D)p.Clone()));
            vertices.AddRange(Vertices.Select(p => p + amount));
            var triangles = new List<IndexTriangle>();
            for (int i = 0; i + 1 < n; i++)
            {
                triangles.Add(new IndexTriangle(i, i + 1, n + i + 1));
                triangles.Add(new IndexTriangle(i, n + i + 1, n + i));
            }
            var mesh = new Mesh(vertices.ToArray(), triangles.ToArray(), nature);
            if (Mesh.IsSmoothNature(nature))
                mesh.UpdateNormals();
            return mesh;
        }

        /// <summary>The path's segments as lines.</summary>
        public Line[] ConvertToLines()
        {
            var lines = new List<Line>();
            for (int i = 0; i + 1 < Vertices.Length; i++)
                lines.Add(new Line((Point3D)Vertices[i].Clone(), (Point3D)Vertices[i + 1].Clone()));
            return lines.ToArray();
        }

        public bool IsPoint => Length() == 0;

        public bool IsInPlane(Plane plane, double tolerance) => Curve.PointsInPlane(Vertices, plane, tolerance);

        public Point3D[] IntersectWith(ICurve other) => Curve.Intersection(this, other);

        public Mesh RevolveAsMesh(double startAngle, double deltaAngle, Vector3D axis, Point3D center, int slices, double tolerance) => Curve.Revolve(Vertices, startAngle, deltaAngle, axis, center, slices);

        public Brep SweepAsBrep(ICurve rail, double tolerance, sweepMethodType method = sweepMethodType.Stationary) => null;

        public Mesh TriangulatePlanar(double tolerance) => Mesh.CreatePlanar(Vertices, Mesh.natureType.Plain);

        /// <summary>Whether the path has two vertices at least and all are numbers.</summary>
        public override bool IsValid() => base.IsValid() && Vertices.Length > 1;

        public override object Clone() => new LinearPath(this);

        #endregion

        #region Polyline maths (shared with the other curve entities)

        internal static double PolylineLength(IList<Point3D> points)
        {
            double length = 0;
            for (int i = 1; i < points.Count; i++)
                length += points[i - 1].DistanceTo(points[i]);
            return length;
        }

        /// <summary>The segment the length along the polyline falls in.</summary>
        internal static int SegmentAtLength(IList<Point3D> points, double length)
        {
            double s = 0;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                s += points[i].DistanceTo(points[i + 1]);
                if (length <= s)
                    return i;
            }
            return Math.Max(0, points.Count - 2);
        }

        /// <summary>The point at the length along the polyline (beyond the ends along the end segments).</summary>
        internal static Point3D PointAtLength(IList<Point3D> points, double length)
        {
            if (points.Count == 1)
                return (Point3D)points[0].Clone();
            double s = 0;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                double l = points[i].DistanceTo(points[i + 1]);
                if (length <= s + l || i + 2 == points.Count)
                {
                    if (l == 0)
                        return (Point3D)points[i].Clone();
                    return points[i] + (points[i + 1] - points[i]) * ((length - s) / l);
                }
                s += l;
            }
            return (Point3D)points[0].Clone();
        }

        /// <summary>The length along the polyline of its point nearest to the given one; false when that is an end the point lies beyond.</summary>
        internal static bool ClosestLength(IList<Point3D> points, Point3D point, out double length)
        {
            length = 0;
            double best = double.MaxValue, s = 0;
            bool inside = false;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Point3D a = points[i], b = points[i + 1];
                double l = a.DistanceTo(b);
                double u = l == 0 ? 0 : Vector3D.Dot(point - a, b - a) / (l * l);
                double clamped = Math.Max(0, Math.Min(1, u));
                double d = (a + (b - a) * clamped).DistanceTo(point);
                if (d < best)
                {
                    best = d;
                    length = s + clamped * l;
                    inside = !((i == 0 && u < 0) || (i + 2 == points.Count && u > 1));
                }
                s += l;
            }
            return inside;
        }

        /// <summary>Points every given length from the start, and the end point.</summary>
        internal static Point3D[] PointsByLength(IList<Point3D> points, double step)
        {
            double length = PolylineLength(points);
            var result = new List<Point3D>();
            if (points.Count == 0)
                return result.ToArray();
            if (step <= 0 || length == 0)
                return new[] { (Point3D)points[0].Clone(), (Point3D)points[points.Count - 1].Clone() };
            int count = (int)Math.Floor(length / step + 1e-9);
            for (int k = 0; k <= count; k++)
                result.Add(PointAtLength(points, Math.Min(k * step, length)));
            if (result[result.Count - 1].DistanceTo(points[points.Count - 1]) > 1e-9 * Math.Max(1, length))
                result.Add((Point3D)points[points.Count - 1].Clone());
            return result.ToArray();
        }

        /// <summary>The part of the polyline between two lengths along it (in reverse when t1 is below t0).</summary>
        internal static Point3D[] SubPolyline(IList<Point3D> points, double t0, double t1)
        {
            bool reversed = t1 < t0;
            double from = Math.Min(t0, t1), to = Math.Max(t0, t1);
            var result = new List<Point3D> { PointAtLength(points, from) };
            double s = 0;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                s += points[i].DistanceTo(points[i + 1]);
                if (s > from && s < to)
                    result.Add((Point3D)points[i + 1].Clone());
            }
            result.Add(PointAtLength(points, to));
            if (reversed)
                result.Reverse();
            return result.ToArray();
        }

        internal static Point3D[] OffsetPolyline(IList<Point3D> points, double amount, Vector3D planeNormal)
        {
            int n = points.Count;
            if (n < 2)
                return points.Select(p => (Point3D)p.Clone()).ToArray();
            bool closed = n > 2 && points[0] == points[n - 1];
            var sides = new Vector3D[n - 1];
            for (int i = 0; i + 1 < n; i++)
            {
                Vector3D d = points[i + 1] - points[i];
                Vector3D side = Vector3D.Cross(d, planeNormal);
                if (!side.IsZero)
                    side.Normalize();
                sides[i] = side;
            }
            var result = new Point3D[n];
            for (int i = 0; i < n; i++)
            {
                Vector3D before = i > 0 ? sides[i - 1] : (closed ? sides[n - 2] : null);
                Vector3D after = i < n - 1 ? sides[i] : (closed ? sides[0] : null);
                Vector3D shift;
                if (before == null)
                    shift = after * amount;
                else if (after == null)
                    shift = before * amount;
                else
                {
                    // The corner moves along the bisector, far enough for both offset lines to pass through it.
                    Vector3D mid = before + after;
                    double cos = Vector3D.Dot(mid, after);
                    shift = mid.IsZero || Math.Abs(cos) < 1e-12 ? after * amount : mid * (amount / cos);
                }
                result[i] = points[i] + shift;
            }
            if (closed)
                result[n - 1] = (Point3D)result[0].Clone();
            return result;
        }

        internal static double SegmentDistance(Point3D a, Point3D b, Point3D p)
        {
            Vector3D ab = b - a;
            double l2 = Vector3D.Dot(ab, ab);
            double u = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, Vector3D.Dot(p - a, ab) / l2));
            return (a + ab * u).DistanceTo(p);
        }

        /// <summary>Newell's (area-weighted, not unit) normal of the polygon through the points.</summary>
        internal static Vector3D NewellNormal(IList<Point3D> points)
        {
            double x = 0, y = 0, z = 0;
            int n = points.Count;
            if (n > 1 && points[0] == points[n - 1])
                n--;
            for (int i = 0; i < n; i++)
            {
                Point3D a = points[i], b = points[(i + 1) % n];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vector3D(x / 2, y / 2, z / 2);
        }

        /// <summary>Whether all points lie within the tolerance of one plane (through their centroid, square to their Newell normal or, for a straight set, any plane through them).</summary>
        internal static bool FitsPlane(IList<Point3D> points, double tolerance, out Plane plane)
        {
            plane = null;
            if (points == null || points.Count == 0)
                return false;
            double cx = points.Average(p => p.X), cy = points.Average(p => p.Y), cz = points.Average(p => p.Z);
            var centroid = new Point3D(cx, cy, cz);
            Vector3D normal = NewellNormal(points);
            if (normal.Length < 1e-12)
            {
                // Straight or degenerate: a plane containing the line.
                Point3D far = points.OrderByDescending(p => p.DistanceTo(points[0])).First();
                Vector3D d = far - points[0];
                if (d.IsZero)
                    d = Vector3D.AxisX;
                d.Normalize();
                normal = Vector3D.Cross(d, Math.Abs(d.Z) < 0.9 ? Vector3D.AxisZ : Vector3D.AxisX);
            }
            normal.Normalize();
            plane = new Plane(centroid, normal);
            foreach (Point3D p in points)
            {
                if (Math.Abs(Vector3D.Dot(p - centroid, normal)) > tolerance)
                    return false;
            }
            return true;
        }

        #endregion
    }
}
