/*
 * Reports whether any vector component exactly equals double.MaxValue, with no tolerance.
 */
using devDept.Geometry;

namespace EyeshotExtensions
{
    public static class VectorExtension
    {
        public static bool IsAnyComponentMaxValue(this Vector3D v)
        {
            return (v.X == double.MaxValue || v.Y == double.MaxValue || v.Z == double.MaxValue);
        }



    }
}
