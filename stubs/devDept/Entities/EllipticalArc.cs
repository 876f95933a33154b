// Stand-in for devDept.Eyeshot.Entities.EllipticalArc (outside library not served by any registry): a part of an
// ellipse between two eccentric angles (radians), always running counter-clockwise about its plane's normal; a
// clockwise arc is kept in the flipped plane.
using System;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class EllipticalArc : Ellipse
    {
        private double _start;
        private double _end;

        /// <summary>The arc between the two eccentric angles (radians; the end is taken above the start).</summary>
        public EllipticalArc(Plane plane, Point3D center, double radiusX, double radiusY, double startParam, double endParam)
            : base(plane, center, radiusX, radiusY)
        {
            _start = startParam;
            _end = endParam;
            while (_end < _start)
                _end += 2 * Math.PI;
            Regen(0);
        }

        /// <summary>
        /// The arc from the direction at startAngle to the direction at endAngle (polar angles from the plane's X
        /// axis, radians), counter-clockwise about the plane's normal when counterclockwise is set, otherwise clockwise.
        /// </summary>
        public EllipticalArc(Plane plane, Point3D center, double radiusX, double radiusY, double startAngle, double endAngle, bool counterclockwise)
            : base(plane, center, radiusX, radiusY)
        {
            SetRange(startAngle, endAngle, counterclockwise);
        }

        /// <summary>The arc from the direction of the start point to the direction of the end point (as seen from the centre).</summary>
        public EllipticalArc(Plane plane, Point3D center, double radiusX, double radiusY, Point3D start, Point3D end, bool counterclockwise)
            : base(plane, center, radiusX, radiusY)
        {
            Point2D s = Plane.Project(start), e = Plane.Project(end);
            SetRange(Math.Atan2(s.Y, s.X), Math.Atan2(e.Y, e.X), counterclockwise);
        }

        /// <summary>Copy constructor.</summary>
        public EllipticalArc(EllipticalArc another) : base(another)
        {
            _start = another._start;
            _end = another._end;
        }

        protected override double StartParam => _start;

        protected override double EndParam => _end;

        private void SetRange(double startAngle, double endAngle, bool counterclockwise)
        {
            if (!counterclockwise)
            {
                FlipPlane();
                startAngle = -startAngle;
                endAngle = -endAngle;
            }
            _start = Eccentric(startAngle);
            _end = Eccentric(endAngle);
            while (_end <= _start)
                _end += 2 * Math.PI;
            Regen(0);
        }

        /// <summary>The eccentric angle of the ellipse point in the direction of the polar angle.</summary>
        private double Eccentric(double polar) => Math.Atan2(Math.Sin(polar) / RadiusY, Math.Cos(polar) / RadiusX);

        /// <summary>Turns the arc round: the plane flips and the range is mirrored.</summary>
        public override void Reverse()
        {
            double start = _start;
            _start = -_end;
            _end = -start;
            base.Reverse();
        }

        public override object Clone() => new EllipticalArc(this);
    }
}
