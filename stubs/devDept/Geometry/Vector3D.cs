// Stand-in for devDept.Geometry.Vector3D (outside library not served by any registry):
// a 3D direction/displacement (a Vector2D with Z); dot and cross products, length,
// normalisation and angles. It transforms without the translation part.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    public class Vector3D : Vector2D
    {
        public double Z { get; set; }

        public Vector3D() { }

        public Vector3D(double x, double y) : base(x, y) { }

        public Vector3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        public Vector3D(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }

        public Vector3D(Vector3D other) : this(other.X, other.Y, other.Z) { }

        /// <summary>The vector from <paramref name="from"/> to <paramref name="to"/>.</summary>
        public Vector3D(Point3D from, Point3D to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z) { }

        /// <summary>The (not normalised) normal of the triangle p1, p2, p3: (p2 - p1) x (p3 - p1); zero when they are collinear.</summary>
        public Vector3D(Point3D p1, Point3D p2, Point3D p3)
        {
            Vector3D n = Cross(new Vector3D(p1, p2), new Vector3D(p1, p3));
            X = n.X;
            Y = n.Y;
            Z = n.Z;
        }

        public new static Vector3D AxisX => new Vector3D(1, 0, 0);
        public new static Vector3D AxisY => new Vector3D(0, 1, 0);
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);
        public static Vector3D AxisMinusX => new Vector3D(-1, 0, 0);
        public static Vector3D AxisMinusY => new Vector3D(0, -1, 0);
        public static Vector3D AxisMinusZ => new Vector3D(0, 0, -1);

        /// <summary>Component by index: 0 = X, 1 = Y, 2 = Z.</summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public override double LengthSquared => X * X + Y * Y + Z * Z;

        public override bool IsZero => X == 0 && Y == 0 && Z == 0;

        /// <summary>True when the length is 1 within 1e-9.</summary>
        public bool IsUnit => Math.Abs(LengthSquared - 1) <= 1e-9;

        /// <summary>The same coordinates as a point.</summary>
        public new Point3D AsPoint => new Point3D(X, Y, Z);

        /// <summary>The angle in radians, from -pi to pi, of the vector's XY projection from the X axis.</summary>
        public double AngleInXY => Math.Atan2(Y, X);

        /// <summary>The elevation in radians of the vector above the XY plane, from -pi/2 (down) to pi/2 (up).</summary>
        public double AngleFromXY => Math.Atan2(Z, Math.Sqrt(X * X + Y * Y));

        /// <summary>True when no component is NaN or infinite.</summary>
        public bool IsValid() => !(double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z) || double.IsInfinity(X) || double.IsInfinity(Y) || double.IsInfinity(Z));

        /// <summary>Scales this vector to unit length; false, leaving it as it is, when it has no length.</summary>
        public override bool Normalize()
        {
            double len = Length;
            if (len == 0 || double.IsNaN(len) || double.IsInfinity(len))
            {
                return false;
            }
            X /= len;
            Y /= len;
            Z /= len;
            return true;
        }

        public override void Negate()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        /// <summary>Makes this vector a unit vector perpendicular to <paramref name="v"/>.</summary>
        public void PerpendicularTo(Vector3D v)
        {
            // Cross with the world axis least aligned with v.
            double ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
            Vector3D axis = ax <= ay && ax <= az ? AxisX : ay <= az ? AxisY : AxisZ;
            Vector3D p = Cross(v, axis);
            p.Normalize();
            X = p.X;
            Y = p.Y;
            Z = p.Z;
        }

        /// <summary>Applies the rotation/scale part of the transformation only (a direction has no position).</summary>
        public override void TransformBy(Transformation transformation)
        {
            double[,] m = transformation.Matrix;
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z;
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z;
            double z = m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z;
            X = x;
            Y = y;
            Z = z;
        }

        public override object Clone() => new Vector3D(X, Y, Z);

        public override double[] ToArray() => new[] { X, Y, Z };

        public static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3D Cross(Vector3D a, Vector3D b) =>
            new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>The vector from <paramref name="b"/> to <paramref name="a"/> (a - b).</summary>
        public static Vector3D Subtract(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>The angle between the two vectors in radians, from 0 to pi.</summary>
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            double la = a.Length, lb = b.Length;
            if (la == 0 || lb == 0)
            {
                return 0;
            }
            double c = Dot(a, b) / (la * lb);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
        }

        public static bool AreParallel(Vector3D a, Vector3D b) => AreParallel(a, b, 1e-9);

        /// <summary>True when the vectors point the same or opposite way within the angle tolerance (radians).</summary>
        public static bool AreParallel(Vector3D a, Vector3D b, double angleTolerance)
        {
            double angle = AngleBetween(a, b);
            return angle <= angleTolerance || Math.PI - angle <= angleTolerance;
        }

        public static bool AreOrthogonal(Vector3D a, Vector3D b) => AreOrthogonal(a, b, 1e-9);

        /// <summary>True when the angle between the vectors is a right angle within the tolerance (radians).</summary>
        public static bool AreOrthogonal(Vector3D a, Vector3D b, double angleTolerance) =>
            Math.Abs(AngleBetween(a, b) - Math.PI / 2) <= angleTolerance;

        public static bool AreCoincident(Vector3D a, Vector3D b) => AreCoincident(a, b, 1e-9);

        /// <summary>True when the two vectors are equal, component by component, within the tolerance.</summary>
        public static bool AreCoincident(Vector3D a, Vector3D b, double tolerance) =>
            Math.Abs(a.X - b.X) <= tolerance && Math.Abs(a.Y - b.Y) <= tolerance && Math.Abs(a.Z - b.Z) <= tolerance;

        public static bool AreOpposite(Vector3D a, Vector3D b) => AreOpposite(a, b, 1e-9);

        /// <summary>True when the vectors point exactly opposite ways within the angle tolerance (radians).</summary>
        public static bool AreOpposite(Vector3D a, Vector3D b, double angleTolerance) =>
            Math.PI - AngleBetween(a, b) <= angleTolerance;

        #region Operators

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3D operator -(Vector3D a) => new Vector3D(-a.X, -a.Y, -a.Z);

        public static Vector3D operator *(Vector3D a, double s) => new Vector3D(a.X * s, a.Y * s, a.Z * s);

        public static Vector3D operator *(double s, Vector3D a) => new Vector3D(a.X * s, a.Y * s, a.Z * s);

        public static Vector3D operator /(Vector3D a, double s) => new Vector3D(a.X / s, a.Y / s, a.Z / s);

        public static Point3D operator +(Vector3D v, Point3D p) => new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        #endregion

        /// <summary>A point and a vector with the same coordinates stand for each other (a new object each time).</summary>
        public static implicit operator Point3D(Vector3D v) => v is null ? null : new Point3D(v.X, v.Y, v.Z);

        public static implicit operator Vector3D(Point3D p) => p is null ? null : new Vector3D(p.X, p.Y, p.Z);

        public override bool Equals(Vector2D other) => base.Equals(other) && Z == ((Vector3D)other).Z;

        public override int GetHashCode() => unchecked(base.GetHashCode() * 397 ^ Z.GetHashCode());

        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{0}, {1}, {2}", X, Y, Z);
    }
}
