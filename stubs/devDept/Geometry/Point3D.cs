// Stand-in for devDept.Geometry.Point3D (outside library not served by any registry):
// a 3D point (a Point2D with Z) with value equality, plain arithmetic and distances.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    public class Point3D : Point2D
    {
        public double Z { get; set; }

        public Point3D() { }

        public Point3D(double x, double y) : base(x, y) { }

        public Point3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        public Point3D(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }

        /// <summary>A new point at (0, 0, 0) on each call, so callers may change it freely.</summary>
        public new static Point3D Origin => new Point3D(0, 0, 0);

        public new static Point3D MaxValue => new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);

        public new static Point3D MinValue => new Point3D(double.MinValue, double.MinValue, double.MinValue);

        /// <summary>Coordinate by index: 0 = X, 1 = Y, 2 = Z.</summary>
        public override double this[int index]
        {
            get => index == 2 ? Z : base[index];
            set
            {
                if (index == 2)
                {
                    Z = value;
                }
                else
                {
                    base[index] = value;
                }
            }
        }

        /// <summary>The same coordinates as a vector.</summary>
        public new Vector3D AsVector => new Vector3D(X, Y, Z);

        public static double Distance(Point3D a, Point3D b) => Math.Sqrt(DistanceSquared(a, b));

        public static double DistanceSquared(Point3D a, Point3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public double DistanceTo(Point3D other) => Distance(this, other);

        /// <summary>The signed distance from the plane, positive on its normal's side.</summary>
        public double DistanceTo(Plane plane) => plane.DistanceTo(this);

        /// <summary>The distance to the nearest point of the segment.</summary>
        public double DistanceTo(Segment3D segment) => segment.DistanceTo(this);

        public static bool AreEqual(Point3D a, Point3D b, double tolerance) => DistanceSquared(a, b) <= tolerance * tolerance;

        /// <summary>The foot of the perpendicular from this point to the (infinite) line of the segment.</summary>
        public Point3D ProjectTo(Segment3D line) => line.PointAt(line.Project(this));

        /// <summary>True when no coordinate is NaN or infinite.</summary>
        public bool IsValid() => !(double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z) || double.IsInfinity(X) || double.IsInfinity(Y) || double.IsInfinity(Z));

        public override void TransformBy(Transformation transformation)
        {
            double[,] m = transformation.Matrix;
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3];
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3];
            double z = m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3];
            double w = m[3, 0] * X + m[3, 1] * Y + m[3, 2] * Z + m[3, 3];
            if (w != 1 && w != 0)
            {
                x /= w;
                y /= w;
                z /= w;
            }
            X = x;
            Y = y;
            Z = z;
        }

        public override object Clone() => new Point3D(X, Y, Z);

        public override double[] ToArray() => new[] { X, Y, Z };

        #region Operators

        public static Point3D operator +(Point3D a, Point3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Point3D operator -(Point3D a, Point3D b) => new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Point3D operator +(Point3D a, Vector3D v) => new Point3D(a.X + v.X, a.Y + v.Y, a.Z + v.Z);

        public static Point3D operator -(Point3D a, Vector3D v) => new Point3D(a.X - v.X, a.Y - v.Y, a.Z - v.Z);

        public static Point3D operator -(Point3D a) => new Point3D(-a.X, -a.Y, -a.Z);

        public static Point3D operator *(Point3D a, double s) => new Point3D(a.X * s, a.Y * s, a.Z * s);

        public static Point3D operator *(double s, Point3D a) => new Point3D(a.X * s, a.Y * s, a.Z * s);

        public static Point3D operator /(Point3D a, double s) => new Point3D(a.X / s, a.Y / s, a.Z / s);

        #endregion

        public override bool Equals(Point2D other) => base.Equals(other) && Z == ((Point3D)other).Z;

        public override int GetHashCode() => unchecked(base.GetHashCode() * 397 ^ Z.GetHashCode());

        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{0}, {1}, {2}", X, Y, Z);
    }
}
