// Stand-in for devDept.Geometry.Quaternion (outside library not served by any registry):
// a quaternion X i + Y j + Z k + W (W is the real part), used for rotations.
using System;
using System.Globalization;

namespace devDept.Geometry
{
    public class Quaternion : ICloneable
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get; set; }

        public Quaternion() : this(0, 0, 0, 1) { }

        public Quaternion(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>The rotation by <paramref name="angle"/> radians about <paramref name="axis"/>.</summary>
        public Quaternion(Vector3D axis, double angle)
        {
            var u = (Vector3D)axis.Clone();
            u.Normalize();
            double s = Math.Sin(angle / 2);
            X = u.X * s;
            Y = u.Y * s;
            Z = u.Z * s;
            W = Math.Cos(angle / 2);
        }

        /// <summary>The quaternion of no rotation (0, 0, 0, 1), new on each call.</summary>
        public static Quaternion Identity => new Quaternion(0, 0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z + W * W);

        /// <summary>Scales to unit length; false, leaving it as it is, when it is zero.</summary>
        public bool Normalize()
        {
            double len = Length;
            if (len == 0 || double.IsNaN(len))
            {
                return false;
            }
            X /= len;
            Y /= len;
            Z /= len;
            W /= len;
            return true;
        }

        /// <summary>The 3x3 rotation matrix of this (unit) quaternion, acting on column vectors.</summary>
        public void ToMatrix(out double[,] matrix)
        {
            double xx = X * X, yy = Y * Y, zz = Z * Z, xy = X * Y, xz = X * Z, yz = Y * Z, wx = W * X, wy = W * Y, wz = W * Z;
            matrix = new double[3, 3]
            {
                { 1 - 2 * (yy + zz), 2 * (xy - wz), 2 * (xz + wy) },
                { 2 * (xy + wz), 1 - 2 * (xx + zz), 2 * (yz - wx) },
                { 2 * (xz - wy), 2 * (yz + wx), 1 - 2 * (xx + yy) },
            };
        }

        public object Clone() => new Quaternion(X, Y, Z, W);

        /// <summary>The Hamilton product a b (b's rotation first, then a's).</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
            a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        public static Quaternion operator *(double s, Quaternion q) => new Quaternion(s * q.X, s * q.Y, s * q.Z, s * q.W);

        public static Quaternion operator *(Quaternion q, double s) => s * q;

        public static Quaternion operator +(Quaternion a, Quaternion b) => new Quaternion(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);

        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{0}, {1}, {2}, {3}", X, Y, Z, W);
    }
}
