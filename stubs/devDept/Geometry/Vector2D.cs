// Stand-in for devDept.Geometry.Vector2D (outside library not served by any registry):
// a 2D direction/displacement (the base of Vector3D); dot product, length, normalisation and angles.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    public class Vector2D : IEquatable<Vector2D>, ICloneable
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Vector2D() { }

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>The vector from <paramref name="from"/> to <paramref name="to"/>.</summary>
        public Vector2D(Point2D from, Point2D to) : this(to.X - from.X, to.Y - from.Y) { }

        public static Vector2D AxisX => new Vector2D(1, 0);
        public static Vector2D AxisY => new Vector2D(0, 1);

        public double Length => Math.Sqrt(LengthSquared);

        public virtual double LengthSquared => X * X + Y * Y;

        public virtual bool IsZero => X == 0 && Y == 0;

        /// <summary>Scales this vector to unit length; false, leaving it as it is, when it has no length.</summary>
        public virtual bool Normalize()
        {
            double len = Length;
            if (len == 0 || double.IsNaN(len) || double.IsInfinity(len))
            {
                return false;
            }
            X /= len;
            Y /= len;
            return true;
        }

        /// <summary>The same coordinates as a point.</summary>
        public Point2D AsPoint => new Point2D(X, Y);

        public virtual void Negate()
        {
            X = -X;
            Y = -Y;
        }

        /// <summary>Applies the rotation/scale part of the transformation (a direction has no position).</summary>
        public virtual void TransformBy(Transformation transformation)
        {
            double[,] m = transformation.Matrix;
            double x = m[0, 0] * X + m[0, 1] * Y;
            double y = m[1, 0] * X + m[1, 1] * Y;
            X = x;
            Y = y;
        }

        public virtual object Clone() => new Vector2D(X, Y);

        /// <summary>The components as an array (X, Y, and Z for a Vector3D).</summary>
        public virtual double[] ToArray() => new[] { X, Y };

        public static double Dot(Vector2D a, Vector2D b) => a.X * b.X + a.Y * b.Y;

        /// <summary>The z component of the 3D cross product of the two vectors.</summary>
        public static double Cross(Vector2D a, Vector2D b) => a.X * b.Y - a.Y * b.X;

        /// <summary>The vector from <paramref name="b"/> to <paramref name="a"/> (a - b).</summary>
        public static Vector2D Subtract(Point2D a, Point2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);

        /// <summary>The unsigned angle between the vectors in radians, from 0 to pi.</summary>
        public static double AngleBetween(Vector2D a, Vector2D b) => Math.Abs(SignedAngleBetween(a, b));

        /// <summary>The angle that turns <paramref name="a"/> onto <paramref name="b"/>, in radians from -pi to pi, counter-clockwise positive.</summary>
        public static double SignedAngleBetween(Vector2D a, Vector2D b) => Math.Atan2(Cross(a, b), Dot(a, b));

        #region Operators

        public static Vector2D operator +(Vector2D a, Vector2D b) => new Vector2D(a.X + b.X, a.Y + b.Y);

        public static Vector2D operator -(Vector2D a, Vector2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);

        public static Vector2D operator -(Vector2D a) => new Vector2D(-a.X, -a.Y);

        public static Vector2D operator *(Vector2D a, double s) => new Vector2D(a.X * s, a.Y * s);

        public static Vector2D operator *(double s, Vector2D a) => new Vector2D(a.X * s, a.Y * s);

        public static Vector2D operator /(Vector2D a, double s) => new Vector2D(a.X / s, a.Y / s);

        /// <summary>Equal components (and the same kind of vector); null equals only null.</summary>
        public static bool operator ==(Vector2D a, Vector2D b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Vector2D a, Vector2D b) => !(a == b);

        #endregion

        public virtual bool Equals(Vector2D other) =>
            !(other is null) && other.GetType() == GetType() && X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is Vector2D v && Equals(v);

        public override int GetHashCode() => unchecked(X.GetHashCode() * 397 ^ Y.GetHashCode());

        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{0}, {1}", X, Y);
    }
}
