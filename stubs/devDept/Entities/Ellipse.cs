// Stand-in for devDept.Eyeshot.Entities.Ellipse (outside library not served by any registry): an ellipse in a
// plane (centre, radius along the plane's X axis and along its Y axis); its parameter is the eccentric angle in
// radians (domain [0, 2 pi]); its NURBS form is the rational quadratic one.
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    /// <summary>
    /// Models an ellipse as a curve in its own plane: points and tangents come from the
    /// eccentric-angle formula over StartParam to EndParam, which subclasses override to become
    /// arcs. Degree, KnotVector and ControlPoints are computed on each read, the last two from
    /// ConicNurbs, which cuts the range into equal pieces of at most a quarter turn and gives each
    /// middle control point the weight cos(step/2); values written to these three are dropped.
    /// SubCurve and SplitBy return EllipticalArc pieces, and Reverse flips the plane's Y axis.
    /// </summary>
    public class Ellipse : Curve
    {
        public Ellipse() : this(Plane.XY, new Point3D(0, 0, 0), 1, 1) { }

        public Ellipse(Plane plane, Point3D center, double radiusX, double radiusY)
        {
            Plane = new Plane((Point3D)center.Clone(), (Vector3D)plane.AxisX.Clone(), (Vector3D)plane.AxisY.Clone());
            RadiusX = radiusX;
            RadiusY = radiusY;
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public Ellipse(Ellipse another) : base(another)
        {
            Plane = (Plane)another.Plane.Clone();
            RadiusX = another.RadiusX;
            RadiusY = another.RadiusY;
        }

        /// <summary>The ellipse's plane; its origin is the centre.</summary>
        public Plane Plane { get; set; }

        public Point3D Center
        {
            get => Plane.Origin;
            set => Plane.Origin = value;
        }

        public double RadiusX { get; set; }

        public double RadiusY { get; set; }

        protected virtual double StartParam => 0;

        protected virtual double EndParam => 2 * Math.PI;

        public override Interval Domain => new Interval(StartParam, EndParam);

        public override Point3D PointAt(double t) => Center + Plane.AxisX * (RadiusX * Math.Cos(t)) + Plane.AxisY * (RadiusY * Math.Sin(t));

        public override Vector3D TangentAt(double t)
        {
            Vector3D v = Plane.AxisX * (-RadiusX * Math.Sin(t)) + Plane.AxisY * (RadiusY * Math.Cos(t));
            if (!v.IsZero)
                v.Normalize();
            return v;
        }

        public override bool IsClosed => EndParam - StartParam >= 2 * Math.PI - 1e-12;

        public override int Degree
        {
            get => 2;
            set { }
        }

        public override double[] KnotVector
        {
            get
            {
                double[] knots;
                Point4D[] points;
                ConicNurbs(out knots, out points);
                return knots;
            }
            set { }
        }

        public override Point4D[] ControlPoints
        {
            get
            {
                double[] knots;
                Point4D[] points;
                ConicNurbs(out knots, out points);
                return points;
            }
            set { }
        }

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

        /// <summary>Turns the curve round: the plane flips (its Y axis and normal reverse) and the range follows.</summary>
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
            var arc = new EllipticalArc(Plane, Center, RadiusX, RadiusY, Math.Min(t0, t1), Math.Max(t0, t1));
            if (t1 < t0)
                arc.Reverse();
            curve = arc;
            return true;
        }

        public override bool SplitBy(Point3D point, out ICurve lower, out ICurve upper)
        {
            double t;
            ClosestPointTo(point, out t);
            lower = new EllipticalArc(Plane, Center, RadiusX, RadiusY, StartParam, t);
            upper = new EllipticalArc(Plane, Center, RadiusX, RadiusY, t, EndParam);
            return t > StartParam && t < EndParam;
        }

        public override Curve GetNurbsForm()
        {
            double[] knots;
            Point4D[] points;
            ConicNurbs(out knots, out points);
            return new Curve(2, knots, points, true);
        }

        public override void TransformBy(Transformation xform)
        {
            Plane.TransformBy(xform);
            base.TransformBy(xform);
        }

        public override object Clone() => new Ellipse(this);

        /// <summary>The rational quadratic NURBS of the range: one arc piece per quarter turn or less.</summary>
        private void ConicNurbs(out double[] knots, out Point4D[] points)
        {
            double t0 = StartParam, t1 = EndParam;
            int pieces = Math.Max(1, (int)Math.Ceiling((t1 - t0) / (Math.PI / 2) - 1e-9));
            double step = (t1 - t0) / pieces;
            double w = Math.Cos(step / 2);
            var cps = new List<Point4D>();
            var k = new List<double> { 0, 0, 0 };
            for (int i = 0; i < pieces; i++)
            {
                double a = t0 + step * i, m = a + step / 2;
                if (i == 0)
                    cps.Add(Weighted(Math.Cos(a), Math.Sin(a), 1));
                cps.Add(Weighted(Math.Cos(m) / w, Math.Sin(m) / w, w));
                cps.Add(Weighted(Math.Cos(a + step), Math.Sin(a + step), 1));
                if (i + 1 < pieces)
                {
                    k.Add((double)(i + 1) / pieces);
                    k.Add((double)(i + 1) / pieces);
                }
            }
            k.AddRange(new[] { 1.0, 1.0, 1.0 });
            knots = k.ToArray();
            points = cps.ToArray();
        }

        private Point4D Weighted(double x, double y, double w)
        {
            Point3D p = Center + Plane.AxisX * (RadiusX * x) + Plane.AxisY * (RadiusY * y);
            return new Point4D(p.X, p.Y, p.Z, w);
        }
    }
}
