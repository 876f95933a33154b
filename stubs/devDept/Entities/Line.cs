// Stand-in for devDept.Eyeshot.Entities.Line (outside library not served by any registry): a straight segment
// entity; its two vertices are its start and end, and its parameter is the length from the start (domain
// [0, length]).
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Line : Entity, ICurve
    {
        public Line() : this(new Point3D(0, 0, 0), new Point3D(0, 0, 0)) { }

        public Line(Point3D start, Point3D end) : base(entityNatureType.Linear)
        {
            Vertices = new[] { start, end };
            UpdateBoundingBox(null);
        }

        public Line(double x1, double y1, double x2, double y2) : this(new Point3D(x1, y1, 0), new Point3D(x2, y2, 0)) { }

        public Line(double x1, double y1, double z1, double x2, double y2, double z2) : this(new Point3D(x1, y1, z1), new Point3D(x2, y2, z2)) { }

        public Line(Segment3D segment) : this((Point3D)segment.P0.Clone(), (Point3D)segment.P1.Clone()) { }

        /// <summary>The segment in the XY plane.</summary>
        public Line(Segment2D segment) : this(new Point3D(segment.P0.X, segment.P0.Y, 0), new Point3D(segment.P1.X, segment.P1.Y, 0)) { }

        /// <summary>The segment between two points given in the plane's coordinates.</summary>
        public Line(Plane plane, Point2D start, Point2D end) : this(plane.PointAt(start.X, start.Y), plane.PointAt(end.X, end.Y)) { }

        /// <summary>The segment between the points (x1, y1) and (x2, y2) of the plane.</summary>
        public Line(Plane plane, double x1, double y1, double x2, double y2) : this(plane.PointAt(x1, y1), plane.PointAt(x2, y2)) { }

        /// <summary>Deserialization constructor; serialization is a plain stand-in here, so nothing is read and the line is the zero segment at the origin.</summary>
        protected Line(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : this() { }

        /// <summary>Copy constructor.</summary>
        public Line(Line another) : base(another) { }

        /// <summary>Whether the two lines lie on one straight line.</summary>
        public static bool AreCollinear(Line first, Line second)
        {
            double scale = Math.Max(1, Math.Max(first.Length(), second.Length()));
            double tolerance = 1e-9 * scale;
            Vector3D d = first.EndPoint - first.StartPoint;
            if (d.IsZero)
                return false;
            d.Normalize();
            Func<Point3D, double> off = p => Vector3D.Cross(p - first.StartPoint, d).Length;
            return off(second.StartPoint) <= tolerance && off(second.EndPoint) <= tolerance;
        }

        public Point3D StartPoint
        {
            get => Vertices[0];
            set => Vertices[0] = value;
        }

        public Point3D EndPoint
        {
            get => Vertices[1];
            set => Vertices[1] = value;
        }

        public Point3D MidPoint => (StartPoint + EndPoint) / 2;

        /// <summary>The unit vector from start to end.</summary>
        public Vector3D Direction
        {
            get
            {
                Vector3D d = EndPoint - StartPoint;
                if (!d.IsZero)
                    d.Normalize();
                return d;
            }
        }

        public Vector3D Tangent => Direction;

        public Vector3D StartTangent => Direction;

        public Vector3D EndTangent => Direction;

        public Interval Domain => new Interval(0, Length());

        public bool IsClosed => false;

        public double Length() => StartPoint.DistanceTo(EndPoint);

        public Point3D PointAt(double t)
        {
            double length = Length();
            return length == 0 ? (Point3D)StartPoint.Clone() : StartPoint + (EndPoint - StartPoint) * (t / length);
        }

        public Vector3D TangentAt(double t) => Direction;

        public bool Project(Point3D point, out double t)
        {
            double length = Length();
            double s = length == 0 ? 0 : Vector3D.Dot(point - StartPoint, EndPoint - StartPoint) / (length * length);
            t = Math.Max(0, Math.Min(1, s)) * length;
            return s >= 0 && s <= 1;
        }

        public bool ClosestPointTo(Point3D point, out double t)
        {
            Project(point, out t);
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

        public Point3D[] GetPointsByLength(double length) => LinearPath.PointsByLength(Vertices, length);

        public Point3D[] GetPointsByLengthPerSegment(double length) => GetPointsByLength(length);

        public ICurve[] GetIndividualCurves() => new ICurve[] { this };

        /// <summary>A segment lies in many planes: the one through it that contains the world axis least parallel to it.</summary>
        public bool IsPlanar(double tolerance, out Plane plane)
        {
            Vector3D d = Direction;
            Vector3D other = Math.Abs(d.Z) < 0.9 ? Vector3D.AxisZ : Vector3D.AxisX;
            Vector3D normal = Vector3D.Cross(d.IsZero ? Vector3D.AxisX : d, other);
            normal.Normalize();
            plane = new Plane(StartPoint, normal);
            return true;
        }

        public bool IsLinear(double tolerance, out Segment3D segment)
        {
            segment = new Segment3D((Point3D)StartPoint.Clone(), (Point3D)EndPoint.Clone());
            return true;
        }

        public void Reverse()
        {
            Array.Reverse(Vertices);
        }

        public bool SubCurve(double t0, double t1, out ICurve curve)
        {
            curve = new Line(PointAt(t0), PointAt(t1));
            return t0 != t1;
        }

        public bool SplitBy(IList<Point3D> points, ref ICurve[] pieces) => Curve.SplitAt(this, points, ref pieces);

        public bool SplitBy(Point3D point, out ICurve lower, out ICurve upper)
        {
            double t;
            Project(point, out t);
            Point3D at = PointAt(t);
            lower = new Line((Point3D)StartPoint.Clone(), at);
            upper = new Line((Point3D)at.Clone(), (Point3D)EndPoint.Clone());
            return t > 0 && t < Length();
        }

        /// <summary>The segment moved sideways (to the right of its direction seen from the normal's tip for a positive amount).</summary>
        public ICurve Offset(double amount, Vector3D planeNormal, double tolerance, bool extendAndTrim)
        {
            Vector3D side = Vector3D.Cross(Direction, planeNormal);
            if (!side.IsZero)
                side.Normalize();
            return new Line(StartPoint + side * amount, EndPoint + side * amount);
        }

        public Curve GetNurbsForm()
        {
            return new Curve(1, new[] { 0.0, 0.0, Length(), Length() }, new[] { new Point4D(StartPoint.X, StartPoint.Y, StartPoint.Z, 1), new Point4D(EndPoint.X, EndPoint.Y, EndPoint.Z, 1) });
        }

        public bool IsPoint => Length() == 0;

        public bool IsInPlane(Plane plane, double tolerance) => Curve.PointsInPlane(Vertices, plane, tolerance);

        public Point3D[] IntersectWith(ICurve other) => Curve.Intersection(this, other);

        public Mesh RevolveAsMesh(double startAngle, double deltaAngle, Vector3D axis, Point3D center, int slices, double tolerance) => Curve.Revolve(Vertices, startAngle, deltaAngle, axis, center, slices);

        public Brep SweepAsBrep(ICurve rail, double tolerance, sweepMethodType method = sweepMethodType.Stationary) => null;

        /// <summary>A segment bounds no area: an empty mesh.</summary>
        public Mesh TriangulatePlanar(double tolerance) => new Mesh();

        public override object Clone() => new Line(this);
    }
}
