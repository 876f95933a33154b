/*
 * Extends a 3D point with a public HeightOver value, set at construction beside the x, y and z
 * coordinates.
 */
using devDept.Eyeshot.Translators;
using devDept.Geometry;

namespace Rocfall3
{
    public class HeightOverBarrierPoint3D : Point3D
    {
        public double HeightOver = 0;

        public HeightOverBarrierPoint3D(double x, double y, double z, double height)
            : base(x, y, z)
        {
            this.HeightOver = height;
        }
    }
}
