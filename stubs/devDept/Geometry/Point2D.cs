// Stand-in for devDept.Geometry.Point2D (outside library not served by any registry):
// a 2D point (the base of Point3D) with value equality, plain arithmetic and distances.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    public class Point2D : IEquatable<Point2D>, ICloneable
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D() { }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>The point of the first two coordinates of the array.</summary>
        public Point2D(double[] xy) : this(xy[0], xy[1]) { }

        /// <summary>A new point at (0, 0) on each call, so callers may change it freely.</summary>
        public static Point2D Origin => new Point2D(0, 0);

        public static Point2D MaxValue => new Point2D(double.MaxValue, double.MaxValue);

        public static Point2D MinValue => new Point2D(double.MinValue, double.MinValue);

        /// <summary>Coordinate by index: 0 = X, 1 = Y (and 2 = Z for a Point3D).</summary>
        public virtual double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>The same coordinates as a vector.</summary>
        public Vector2D AsVector => new Vector2D(X, Y);

        /// <summary>The distance in the XY plane.</summary>
        public static double Distance(Point2D a, Point2D b) => Math.Sqrt(DistanceSquared(a, b));

        public static double DistanceSquared(Point2D a, Point2D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>The distance in the XY plane.</summary>
        public double DistanceTo(Point2D other) => Distance(this, other);

        /// <summary>The distance to the nearest point of the segment.</summary>
        public double DistanceTo(Segment2D segment) => segment.DistanceTo(this);

        /// <summary>Applies the transformation to (X, Y, 0); a Point3D transforms all three coordinates.</summary>
        public virtual void TransformBy(Transformation transformation)
        {
            double[,] m = transformation.Matrix;
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 3];
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 3];
            X = x;
            Y = y;
        }

        public virtual object Clone() => new Point2D(X, Y);

        /// <summary>The coordinates as an array (X, Y, and Z for a Point3D).</summary>
        public virtual double[] ToArray() => new[] { X, Y };

        #region Operators

        public static Point2D operator +(Point2D a, Point2D b) => new Point2D(a.X + b.X, a.Y + b.Y);

        public static Point2D operator -(Point2D a, Point2D b) => new Point2D(a.X - b.X, a.Y - b.Y);

        public static Point2D operator +(Point2D a, Vector2D v) => new Point2D(a.X + v.X, a.Y + v.Y);

        public static Point2D operator -(Point2D a, Vector2D v) => new Point2D(a.X - v.X, a.Y - v.Y);

        public static Point2D operator -(Point2D a) => new Point2D(-a.X, -a.Y);

        public static Point2D operator *(Point2D a, double s) => new Point2D(a.X * s, a.Y * s);

        public static Point2D operator *(double s, Point2D a) => new Point2D(a.X * s, a.Y * s);

        public static Point2D operator /(Point2D a, double s) => new Point2D(a.X / s, a.Y / s);

        /// <summary>Equal coordinates (and the same kind of point); null equals only null.</summary>
        public static bool operator ==(Point2D a, Point2D b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Point2D a, Point2D b) => !(a == b);

        #endregion

        /// <summary>Equal when of the same kind (2D, 3D, ...) with equal coordinates.</summary>
        public virtual bool Equals(Point2D other) =>
            !(other is null) && other.GetType() == GetType() && X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is Point2D p && Equals(p);

        public override int GetHashCode() => unchecked(X.GetHashCode() * 397 ^ Y.GetHashCode());

        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{0}, {1}", X, Y);
    }
}
