using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EntityOperators {
    public static class CustomVector {
        /// <summary>
        /// Distance between 2 points absolute value.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        /// 
        public static double AbsDist(this Point2D a, Point2D b) {
            if (a == null || b == null) {
                return double.MaxValue;
            }
            return System.Math.Abs(a.DistanceTo(b));
        }

        /// <summary>
        /// Distance between 3D points absolute value.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static double AbsDist(this Point3D a, Point3D b) {
            if (a == null || b == null) {
                return double.MaxValue;
            }
            return System.Math.Abs(a.DistanceTo(b));
        }

        /// <summary>
        /// 2D point comparison of position.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool AreTheSame(this Point2D a, Point2D b, double tolerance = 0.000001) {
            // Strict less-than means points exactly one tolerance apart count as different; a null
            // point gives MaxValue distance and is never the same as anything.
            return CustomVector.AbsDist(a, b) < tolerance;
        }

        /// <summary>
        /// 3D point comparison of position.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool AreTheSame(this Point3D a, Point3D b, double tolerance = 0.000001) {
            return CustomVector.AbsDist(a, b) < tolerance;
        }

        /// <summary>
        /// 3D vector comparison of direction.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool AreTheSame(Vector3D a, Vector3D b, double tolerance = 0.000001) {
            // Vectors are compared as points, so this checks equal components, not just equal
            // direction; (1,0,0) and (2,0,0) differ.
            return AreTheSame(a.AsPoint, b.AsPoint, tolerance);
        }

        /// <summary>
        /// Sets the coordinates to the chosen decimal place's value.
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="decimals"></param>
        public static void RoundOff(Point2D pt, int decimals) {
            // A negative decimals count leaves the point unchanged instead of letting Math.Round
            // throw.
            if (pt != null && decimals >= 0) {
                pt.X = System.Math.Round(pt.X, decimals);
                pt.Y = System.Math.Round(pt.Y, decimals);
            }
        }

        /// <summary>
        /// Sets the coordinates to the chosen decimal place's value.
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="decimals"></param>
        public static void RoundOff(Point3D pt, int decimals) {
            if (pt != null && decimals >= 0) {
                pt.X = System.Math.Round(pt.X, decimals);
                pt.Y = System.Math.Round(pt.Y, decimals);
                pt.Z = System.Math.Round(pt.Z, decimals);
            }
        }

        /// <summary>
        /// Compares two 3D points up to specified decimal points, and detemrine equality.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static bool AreTheSame(this Point3D a, Point3D b, int decimals) {
            // Reference equality first makes two nulls, or the same instance, equal; a negative
            // decimals count falls back to that reference result only.
            bool retval = a == b;
            if (a != null && b != null && decimals >= 0 && !retval) {
                retval = System.Math.Round(a.X, decimals) == System.Math.Round(b.X, decimals)
                    && System.Math.Round(a.Y, decimals) == System.Math.Round(b.Y, decimals)
                    && System.Math.Round(a.Z, decimals) == System.Math.Round(b.Z, decimals);
            }
            return retval;
        }

        public static bool AreTheSame(this Point2D a, Point2D b, int decimals) {
            // Same rule as the 3D overload: identical references match even when decimals is
            // negative, and a single null never matches.
            bool retval = a == b;
            if (a != null && b != null && decimals >= 0 && !retval) {
                retval = System.Math.Round(a.X, decimals) == System.Math.Round(b.X, decimals)
                    && System.Math.Round(a.Y, decimals) == System.Math.Round(b.Y, decimals);
            }
            return retval;
        }

        /// <summary>
        /// Returns a normalized vector, if possible. 
        /// a - b
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="ab"></param>
        /// <returns></returns>
        public static bool NormalizedVector(Point3D a, Point3D b, out Vector3D ab) {
            ab = null;
            if (a == null || b == null) {
                return false;
            }

            // The vector runs from a to b, not a minus b. On failure ab is null for a null point
            // but stays as the zero vector when the points coincide.
            ab = new Vector3D(a, b);

            if (ab.IsZero) {
                return false;
            }

            ab.Normalize();
            return true;
        }

        /// <summary>
        /// Generic version of 3D point average, if any points are null, they are filtered out.
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static Point3D Average(params Point3D[] pts) {
            return Average((IEnumerable<Point3D>)pts);
        }

        /// <summary>
        /// Generic version of 3D point average, if any points are null, they are filtered out.
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>

        public static Point3D Average(this IEnumerable<Point3D> points) {
            if (points == null) {
                return null;
            }

            // The filter is deferred, so Any, Count and each Sum re-enumerate the source; a source
            // that yields different points each pass gives inconsistent results.
            var pts = points.Where(point => point != null);
            if (!pts.Any()) {
                return null;
            }

            // The count is of non-null points only, e.g. (0,0,0), null and (2,4,6) average to
            // (1,2,3).
            int ct = pts.Count();
            double x = pts.Sum(point => point.X) / ct;
            double y = pts.Sum(point => point.Y) / ct;
            double z = pts.Sum(point => point.Z) / ct;
            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Generic version of 2D point average, if any points are null, they are filtered out.
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static Point2D Average(params Point2D[] pts) {
            return Average((IEnumerable<Point2D>)pts);
        }

        /// <summary>
        /// Generic version of 2D point average, if any points are null, they are filtered out.
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static Point2D Average(IEnumerable<Point2D> points) {
            if (points == null) {
                return null;
            }

            var pts = points.Where(point => point != null);
            if (!pts.Any()) {
                return null;
            }

            // Nulls are excluded from the divisor too, so (1,1), null and (3,5) average to (2,3).
            int ct = pts.Count();
            double x = pts.Sum(point => point.X) / ct;
            double y = pts.Sum(point => point.Y) / ct;
            return new Point2D(x, y);
        }

        /// <summary>
        /// Returns a very, very high value 3D point.
        /// </summary>
        /// <returns></returns>
        public static Point3D MaxPoint() {
            // Useful as a starting value for a running minimum, since every real coordinate
            // compares lower.
            return new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
        }

        /// <summary>
        /// Gives a very, very high value to a 3D point.
        /// </summary>
        /// <param name="pt"></param>
        public static void MaxPoint(Point3D pt) {
            if (pt == null) {
                return;
            }
            pt.X = double.MaxValue;
            pt.Y = double.MaxValue;
            pt.Z = double.MaxValue;
        }

        /// <summary>
        /// Returns a very, very low value 3D point.
        /// </summary>
        /// <returns></returns>
        public static Point3D MinPoint() {
            // Useful as a starting value for a running maximum, since every real coordinate
            // compares higher.
            return new Point3D(double.MinValue, double.MinValue, double.MinValue);
        }

        /// <summary>
        /// Gives a very, very low value to a 3D point.
        /// </summary>
        /// <param name="pt"></param>
        public static void MinPoint(Point3D pt) {
            if (pt == null) {
                return;
            }
            pt.X = double.MinValue;
            pt.Y = double.MinValue;
            pt.Z = double.MinValue;
        }

        /// <summary>
        /// Returns a 2D point from selected coordinates
        /// </summary>
        /// <param name="coordinates"></param>
        /// <returns></returns>
        public static Point2D ToPoint2D(params double[] coordinates) {
            // Extra coordinates beyond the first two are ignored.
            if (coordinates == null || coordinates.Length < 2) {
                return null;
            }
            return new Point2D(coordinates[0], coordinates[1]);
        }

        /// <summary>
        /// Returns a 3D point from selected coordinates
        /// </summary>
        /// <param name="coordinates"></param>
        /// <returns></returns>
        public static Point3D ToPoint3D(params double[] coordinates) {
            // Extra coordinates beyond the first three are ignored.
            if (coordinates == null || coordinates.Length < 3) {
                return null;
            }
            return new Point3D(coordinates[0], coordinates[1], coordinates[2]);
        }
    }
}
