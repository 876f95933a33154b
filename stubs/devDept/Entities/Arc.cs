// Stand-in for devDept.Eyeshot.Entities.Arc (outside library not served by any registry): a part of a circle
// between two angles (radians from the plane's X axis), running counter-clockwise about the plane's normal.
using System;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Arc : Circle
    {
        private double _start;
        private double _end;

        /// <summary>The arc of the circle from the start angle to the end angle (radians; the end is taken above the start).</summary>
        public Arc(Plane plane, Point3D center, double radius, double startAngle, double endAngle) : base(plane, center, radius)
        {
            _start = startAngle;
            _end = endAngle;
            while (_end < _start)
                _end += 2 * Math.PI;
            Regen(0);
        }

        /// <summary>The arc around the centre from the start point's direction to the end point's, counter-clockwise; the radius is the start point's distance.</summary>
        public Arc(Plane plane, Point3D center, Point3D start, Point3D end) : base(plane, center, Distance(plane, center, start))
        {
            Point2D s = Plane.Project(start), e = Plane.Project(end);
            _start = Math.Atan2(s.Y, s.X);
            _end = Math.Atan2(e.Y, e.X);
            while (_end <= _start)
                _end += 2 * Math.PI;
            Regen(0);
        }

        /// <summary>The arc of the radius around the centre from the start point's direction to the end point's: counter-clockwise, or clockwise with reverse.</summary>
        public Arc(Plane plane, Point3D center, double radius, Point3D start, Point3D end, bool reverse) : base(plane, center, radius)
        {
            Point2D s = Plane.Project(start), e = Plane.Project(end);
            double a = Math.Atan2(s.Y, s.X), b = Math.Atan2(e.Y, e.X);
            if (reverse)
            {
                // Clockwise here is counter-clockwise in the flipped plane, where an angle a becomes -a.
                FlipPlane();
                a = -a;
                b = -b;
            }
            _start = a;
            _end = b;
            while (_end <= _start)
                _end += 2 * Math.PI;
            Regen(0);
        }

        /// <summary>The arc from the first point through the second to the third; flip takes the other arc from the first to the third point.</summary>
        public Arc(Point3D first, Point3D second, Point3D third, bool flip = false) : base(ThreePointPlane(first, second, third), ThreePointCenter(first, second, third), ThreePointCenter(first, second, third).DistanceTo(first))
        {
            // The plane's normal makes first -> second -> third counter-clockwise.
            Point2D a = Plane.Project(first), c = Plane.Project(third);
            _start = Math.Atan2(a.Y, a.X);
            _end = Math.Atan2(c.Y, c.X);
            while (_end <= _start)
                _end += 2 * Math.PI;
            if (flip)
            {
                FlipPlane();
                // The other arc runs clockwise from the first point's angle s down to the third's, e - 2 pi;
                // in the flipped plane an angle a becomes -a.
                double s = _start, e = _end;
                _start = -s;
                _end = 2 * Math.PI - e;
                while (_end <= _start)
                    _end += 2 * Math.PI;
            }
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public Arc(Arc another) : base(another)
        {
            _start = another._start;
            _end = another._end;
        }

        protected override double StartAngle => _start;

        protected override double EndAngle => _end;

        /// <summary>The point halfway along the arc.</summary>
        public Point3D MidPoint => PointAt((_start + _end) / 2);

        /// <summary>The angle the arc sweeps, in degrees.</summary>
        public double AngleInDegrees => (_end - _start) * 180.0 / Math.PI;

        /// <summary>Turns the arc round: the plane flips and the angles are mirrored.</summary>
        public override void Reverse()
        {
            double start = _start;
            _start = -_end;
            _end = -start;
            base.Reverse();
        }

        public override object Clone() => new Arc(this);

        private static double Distance(Plane plane, Point3D center, Point3D point)
        {
            // Measured in the plane, so a start point off the plane still gives the arc's radius there.
            var p = new Plane(center, plane.AxisX, plane.AxisY);
            Point2D uv = p.Project(point);
            return Math.Sqrt(uv.X * uv.X + uv.Y * uv.Y);
        }

        private static Plane ThreePointPlane(Point3D a, Point3D b, Point3D c)
        {
            Vector3D n = Vector3D.Cross(b - a, c - b);
            if (n.Length < 1e-12 * Math.Max(1, a.DistanceTo(b) * b.DistanceTo(c)))
                throw new ArgumentException("The three points of an arc cannot be on one line.");
            n.Normalize();
            Vector3D x = b - a;
            x.Normalize();
            Vector3D y = Vector3D.Cross(n, x);
            return new Plane(a, x, y);
        }

        /// <summary>The circumcentre of the three points.</summary>
        private static Point3D ThreePointCenter(Point3D a, Point3D b, Point3D c)
        {
            Vector3D ab = b - a, ac = c - a;
            Vector3D n = Vector3D.Cross(ab, ac);
            double d = 2 * Vector3D.Dot(n, n);
            if (d == 0)
                throw new ArgumentException("The three points of an arc cannot be on one line.");
            Vector3D v = (Vector3D.Cross(n, ab) * Vector3D.Dot(ac, ac) + Vector3D.Cross(ac, n) * Vector3D.Dot(ab, ab)) / d;
            return a + v;
        }
    }
}
