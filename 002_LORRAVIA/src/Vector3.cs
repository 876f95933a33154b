/*
 * Mutable 3D vector of doubles with component-wise arithmetic, dot and cross products, length,
 * rotation and averaging. Every operation returns a new value and leaves the receiver unchanged.
 * Division multiplies by the reciprocal, so a zero length or zero divisor produces infinities or
 * NaN instead of throwing.
 */
using System;
using System.Linq;

namespace LORRAVIA
{
    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 X { get { return new Vector3(1.0, 0.0, 0.0); } }

        public static Vector3 Y { get { return new Vector3(0.0, 1.0, 0.0); } }

        public static Vector3 Z { get { return new Vector3(0.0, 0.0, 1.0); } }

        //nan is not equal to anything, including itself
        //null or undefined but does not throw errors when being compared by == or .Equals
        public static Vector3 Invalid { get { return new Vector3(double.NaN, double.NaN, double.NaN); } }

        /// <summary>
        /// The parameterless struct constructor leaves all three fields at 0.
        /// </summary>
        public static Vector3 Zero { get { return new Vector3(); } }

        /// <summary>
        /// A zero vector gives NaN components here: 1.0 / 0 is infinity, and 0 times infinity is
        /// NaN.
        /// </summary>
        public Vector3 normalized()
        {
            return this / length();
        }

        //based on https://math.stackexchange.com/a/2435086
        public Vector3 rotated(Vector3 axis_normalized, double radians)
        {
            //v * cos(theta) + (k x v) * sin(theta) + k * (k . v) * (1 − cos(theta)).
            var cos_theta = Math.Cos(radians);
            // Example: rotating X about Z by pi/2 gives cos 0 and sin 1, and Z cross X is Y, so
            // the result is (0,1,0) apart from rounding of cos near 6e-17.
            return (this * cos_theta) +
                   (axis_normalized.cross(this) * Math.Sin(radians)) +
                   (axis_normalized * (axis_normalized.dot(this) * (1 - cos_theta)));
        }

        public double length()
        {
            return Math.Sqrt(length_squared());
        }

        public double length_squared()
        {
            return x * x + y * y + z * z;
        }

        public double distance(Vector3 other)
        {
            return (other - this).length();
        }

        public double dot(Vector3 other)
        {
            return x * other.x + y * other.y + z * other.z;
        }

        /// <summary>
        /// Each component is compared separately with the same tolerance, and all three must pass.
        /// </summary>
        public bool is_equal_approx(Vector3 other, double tolerance = 0.000000000001)
        {
            return x.IsEqualTo(other.x, tolerance) && y.IsEqualTo(other.y, tolerance) && z.IsEqualTo(other.z, tolerance);
        }

        /// <summary>
        /// Normal of the triangle a, b, c, following the right-hand rule; a = origin, b = X, c = Y
        /// gives (0,0,1), and swapping b and c flips it to (0,0,-1).
        /// </summary>
        public static Vector3 cross(Vector3 a, Vector3 b, Vector3 c)
        {
            return (b - a).cross(c - a);
        }

        /// <summary>
        /// Right-handed: X cross Y is (0,0,1), and Y cross X is (0,0,-1).
        /// </summary>
        public Vector3 cross(Vector3 other)
        {
            double nx = (y * other.z) - (z * other.y);
            double ny = (z * other.x) - (x * other.z);
            double nz = (x * other.y) - (y * other.x);
            return new Vector3(nx, ny, nz);
        }

        /// <summary>
        /// An empty array sums to zero and divides by a length of 0, so every component becomes
        /// NaN.
        /// </summary>
        public static Vector3 average(params Vector3[] vectors)
        {
            return sum(vectors) / vectors.Length;
        }

        public static Vector3 sum(params Vector3[] vectors)
        {
            return new Vector3(vectors.Sum(v => v.x), vectors.Sum(v => v.y), vectors.Sum(v => v.z));
        }

        public static Vector3 operator +(Vector3 other)
        {
            return other;
        }

        public static Vector3 operator -(Vector3 other)
        {
            return new Vector3 { x = -other.x, y = -other.y, z = -other.z };
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(double factor, Vector3 a)
        {
            return new Vector3(factor * a.x, factor * a.y, factor * a.z);
        }

        public static Vector3 operator *(Vector3 a, double factor)
        {
            return factor * a;
        }

        /// <summary>
        /// A divisor of 0 makes the factor infinite, giving infinite components, or NaN where a
        /// component is 0.
        /// </summary>
        public static Vector3 operator /(Vector3 a, double divided)
        {
            return a * (1.0 / divided);
        }
    }
}
