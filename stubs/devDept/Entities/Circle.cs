// Stand-in for devDept.Eyeshot.Entities.Circle (outside library not served by any registry): a circle in a plane
// (centre, radius); its parameter is the angle in radians from the plane's X axis (domain [0, 2 pi]); its NURBS
// form is the rational quadratic one.
using System;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Circle : Curve
    {
        public Circle(Plane plane, Point3D center, double radius)
        {
            Plane = new Plane((Point3D)center.Clone(), (Vector3D)plane.AxisX.Clone(), (Vector3D)plane.AxisY.Clone());
            Radius = radius;
            Regen(0);
        }

        public Circle(Plane plane, double radius) : this(plane, plane.Origin, radius) { }

        public Circle(Point3D center, double radius) : this(Plane.XY, center, radius) { }

        /// <summary>A circle in a plane parallel to XY.</summary>
        public Circle(double x, double y, double z, double radius) : this(Plane.XY, new Point3D(x, y, z), radius) { }

        /// <summary>Copy constructor.</summary>
        public Circle(Circle another) : base(another)
        {
            Plane = (Plane)another.Plane.Clone();
            Radius = another.Radius;
        }

        /// <summary>The circle's plane; its origin is the centre.</summary>
        public Plane Plane { get; set; }

        public Point3D Center
        {
            get => Plane.Origin;
            set => Plane.Origin = value;
        }

        public double Radius { get; set; }

        public double Diameter => 2 * Radius;

        protected virtual double StartAngle => 0;

        protected virtual double EndAngle => 2 * Math.PI;

        public override Interval Domain => new Interval(StartAngle, EndAngle);

        public override Point3D PointAt(double t) => Center + Plane.AxisX * (Radius * Math.Cos(t)) + Plane.AxisY * (Radius * Math.Sin(t));

        public override Vector3D TangentAt(double t)
        {
            Vector3D v = Plane.AxisX * -Math.Sin(t) + Plane.AxisY * Math.Cos(t);
            v.Normalize();
            return v;
        }

        public override bool IsClosed => EndAngle - StartAngle >= 2 * Math.PI - 1e-12;

        public override double Length() => Radius * (EndAngle - StartAngle);

        public override int Degree
        {
            get => 2;
            set { }
        }

        public override double[] KnotVector
        {
            get => AsEllipse().KnotVector;
            set { }
        }

        public override Point4D[] ControlPoints
        {
            get => AsEllipse().ControlPoints;
            set { }
        }

        private EllipticalArc AsEllipse() => new EllipticalArc(Plane, Center, Radius, Radius, StartAngle, EndAngle);

        public override Curve GetNurbsForm() => AsEllipse().GetNurbsForm();

        /// <summary>The angle of the nearest point: the point's direction from the centre in the plane (clamped to an arc's ends).</summary>
        public override bool Project(Point3D point, out double t)
        {
            Point2D uv = Plane.Project(point);
            double a = Math.Atan2(uv.Y, uv.X);
            if (IsClosed)
            {
                t = a < 0 ? a + 2 * Math.PI : a;
                return true;
            }
            while (a < StartAngle)
                a += 2 * Math.PI;
            while (a > StartAngle + 2 * Math.PI)
                a -= 2 * Math.PI;
            if (a <= EndAngle)
            {
                t = a;
                return true;
            }
            // Beyond the arc: the nearer end.
            t = PointAt(StartAngle).DistanceTo(point) <= PointAt(EndAngle).DistanceTo(point) ? StartAngle : EndAngle;
            return false;
        }

        public override bool ClosestPointTo(Point3D point, out double t)
        {
            Project(point, out t);
            return true;
        }

        public override bool GetParamFromLength(double length, out double t)
        {
            t = StartAngle + (Radius == 0 ? 0 : length / Radius);
            return length >= 0 && length <= Length();
        }

        public override bool GetLengthFromParam(double t, out double length)
        {
            length = (t - StartAngle) * Radius;
            return t >= StartAngle && t <= EndAngle;
        }

        public override Point3D[] GetPointsByLength(double length)
        {
            double total = Length();
            if (length <= 0 || total == 0)
                return new[] { StartPoint, EndPoint };
            int count = (int)Math.Floor(total / length + 1e-9);
            var points = Enumerable.Range(0, count + 1).Select(k => PointAt(StartAngle + Math.Min(k * length, total) / Radius)).ToList();
            if (points[points.Count - 1].DistanceTo(EndPoint) > 1e-9 * Math.Max(1, total))
                points.Add(EndPoint);
            return points.ToArray();
        }

        public override Point3D[] GetPointsByLengthPerSegment(double length) => GetPointsByLength(length);

        public override bool IsPlanar(double tolerance, out Plane plane)
        {
            plane = (Plane)Plane.Clone();
            return true;
        }

        public override bool IsLinear(double tolerance, out Segment3D segment)
        {
            segment = null;
            return false;
        }

        /// <summary>Turns the curve round: the plane flips (its Y axis and normal reverse).</summary>
        public override void Reverse()
        {
            FlipPlane();
            if (Vertices != null)
                Array.Reverse(Vertices);
        }

        protected virtual void FlipPlane()
        {
            Plane = new Plane(Plane.Origin, Plane.AxisX, -Plane.AxisY);
        }

        public override bool SubCurve(double t0, double t1, out ICurve curve)
        {
            curve = null;
            if (t0 == t1)
                return false;
            var arc = new Arc(Plane, Center, Radius, Math.Min(t0, t1), Math.Max(t0, t1));
            if (t1 < t0)
                arc.Reverse();
            curve = arc;
            return true;
        }

        public override bool SplitBy(Point3D point, out ICurve lower, out ICurve upper)
        {
            double t;
            ClosestPointTo(point, out t);
            lower = new Arc(Plane, Center, Radius, StartAngle, t);
            upper = new Arc(Plane, Center, Radius, t, EndAngle);
            return t > StartAngle && t < EndAngle;
        }

        /// <summary>The same circle (or arc) with the radius grown by the amount when the offset side is outwards.</summary>
        public override ICurve Offset(double amount, Vector3D planeNormal, double tolerance, bool extendAndTrim)
        {
            var copy = (Circle)Clone();
            copy.Radius = Radius + (Vector3D.Dot(planeNormal, Plane.AxisZ) >= 0 ? amount : -amount);
            copy.Regen(0);
            return copy;
        }

        public override void TransformBy(Transformation xform)
        {
            Point3D rim = PointAt(0);
            Plane.TransformBy(xform);
            rim.TransformBy(xform);
            Radius = rim.DistanceTo(Center);
            base.TransformBy(xform);
        }

        public override object Clone() => new Circle(this);
    }
}
