using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EyeshotExtensions
{
    public static class PointExtension
    {
        public static string FormatAsString(this Point3D point, string format = "0.000")
        {
            return $"({string.Format("{0:" + format + "}", point.X)}, {string.Format("{0:" + format + "}", point.Y)}, {string.Format("{0:" + format + "}", point.Z)})";
        }

        public static float[] ToFloatArray(this Point3D point)
        {
            return point.ToArray().Select(p => (float)p).ToArray(); ;
        }

        public static Point3D ToPoint3D(this double[] values)
        {
            if (values.Count() != 3)
                return null; //not enough params

            return new Point3D(values[0], values[1], values[2]);
        }

        public static Point3D Average(this IEnumerable<Point3D> points)
        {
            double x = 0.0, y = 0.0, z = 0.0;
            var count = 0;
            foreach (var pt in points)
            {
                x += pt.X;
                y += pt.Y;
                z += pt.Z;
                ++count;
            }

            if (count != 0)
                return new Point3D((x / count), (y / count), (z / count));

            return null;

        }

        /// <summary>
        /// Returns the angle to <paramref name="vector2"/>.
        /// </summary>
        /// <returns>Angle in radians.</returns>
        public static double AngleTo(this Vector3D vector1, Vector3D vector2) => Vector3D.AngleBetween(vector1, vector2);

        /// <summary>
        /// Returns the angle to <paramref name="vector2"/>
        /// </summary>
        public static double angle_to(this Vector3D vector1, Vector3D vector2)
        {
            if (vector1.Equals(vector2))
                return 0.0;

            double dotprod = Vector3D.Dot(vector1, vector2);
            double len = vector1.Length * vector2.Length;

            return Math.Acos(Math.Max(-1.0, Math.Min(dotprod / len, 1.0)));
        }

        public static Vector3D ProjectOnTo(this Vector3D value, Vector3D onTo)
        {
            if (onTo == null)
                return (Vector3D)value.Clone();

            onTo = (Vector3D)onTo.Clone();
            if (!onTo.IsUnit)
                onTo.Normalize();

            var parProj = Vector3D.Dot(value, onTo);
            return new Vector3D(onTo.X * parProj, onTo.Y * parProj, onTo.Z * parProj);
        }

        public static Vector3D ProjectOnToPlane(this Vector3D value, Vector3D plane_normal)
        {
            return value - value.ProjectOnTo(plane_normal);
        }

        public static Point3D ProjectOnToPlane(this Point3D value, Point3D plane_origin, Vector3D plane_normal)
        {
            if (!plane_normal.IsUnit)
            {
                plane_normal = (Vector3D)plane_normal.Clone();
                plane_normal.Normalize();
            }

            var dist = Vector3D.Dot(value - plane_origin, plane_normal);
            return value - dist * plane_normal;
        }

        public static double DistanceFromPlane(this Point3D value, Point3D plane_origin, Vector3D plane_normal)
        {
            if (plane_origin == null || plane_normal == null)
                return 0.0;

            if (!plane_normal.IsUnit)
            {
                plane_normal = (Vector3D)plane_normal.Clone();
                plane_normal.Normalize();
            }

            var tmp = new Vector3D(value.X - plane_origin.X, value.Y - plane_origin.Y, value.Z - plane_origin.Z);

            return tmp.ProjectOnTo(plane_normal).Length;
        }

        private static bool IsEqualTo(double val1, double val2, double epsilon)
        {
            return Math.Abs(val1 - val2) < epsilon;
        }

        public static bool IsEqualTo(this Point2D pt, Point2D other, double epsilon = 1e-9)
        {
            return (pt.DistanceTo(other) < epsilon);
        }

        public static bool IsEqualTo(this Point3D pt1, Point3D pt2, double epsilon)
        {
            if (IsEqualTo(pt1.X, pt2.X, epsilon) && IsEqualTo(pt1.Y, pt2.Y, epsilon) && IsEqualTo(pt1.Z, pt2.Z, epsilon))
                return true;

            return false;
        }

        public static bool DoRangesOverlap(double r1Min, double r1Max, double r2Min, double r2Max, double epsilon = 1.490116119385e-08)
        {
            return (r1Min - epsilon <= r2Max && r2Min <= r1Max + epsilon);
        }

        public static bool DoRangesOverlap(Point3D r1Min, Point3D r1Max, Point3D r2Min, Point3D r2Max, double epsilon = 1.490116119385e-08)
        {
            return (DoRangesOverlap(r1Min.X, r1Max.X, r2Min.X, r2Max.X, epsilon) && 
                DoRangesOverlap(r1Min.Y, r1Max.Y, r2Min.Y, r2Max.Y, epsilon) && 
                DoRangesOverlap(r1Min.Z, r1Max.Z, r2Min.Z, r2Max.Z, epsilon));
        }

        public static void CrossProduct(Vector3D n1, Vector3D n2, ref Vector3D cp)
        {
            cp.X = n1.Y * n2.Z - n1.Z * n2.Y;
            cp.Y = n1.Z * n2.X - n1.X * n2.Z;
            cp.Z = n1.X * n2.Y - n1.Y * n2.X;
        }

        public static Vector3D Normalized(this Vector3D v) 
        {
            if (v == null)
                return v;

            if (v.IsZero)
                return new Vector3D();

            Vector3D nv = (Vector3D)v.Clone();
            nv.Normalize();

            return nv;
        }

        public static double GetPointsDistance(this Point3D pt1, Point3D pt2)
        {
            if (pt1 == null || pt2 == null)
                throw new ArgumentNullException("Point 3D objects are null.");

            return Point3D.Distance(pt1, pt2);
        }
    }
}
