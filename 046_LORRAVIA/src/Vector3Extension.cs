using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Conversions between the viewport's points and vectors and the Vector3 the intersection
    /// algorithms (LORRAVIAIntersection) work on.
    /// </summary>
    public static class Vector3Extension
    {
        public static Vector3 to_vector3(this Point3D point)
        {
            return new Vector3(point.X, point.Y, point.Z);
        }

        public static Vector3 to_vector3(this Vector3D vector)
        {
            return new Vector3(vector.X, vector.Y, vector.Z);
        }

        public static Point3D to_point3d(this Vector3 vector)
        {
            return new Point3D(vector.x, vector.y, vector.z);
        }
    }
}
