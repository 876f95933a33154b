// Stand-in for devDept.Geometry.Rotation (outside library not served by any registry):
// a right-handed rotation by an angle in radians about an axis, through the origin or a point.
namespace devDept.Geometry
{
    public class Rotation : Transformation
    {
        public Rotation(double angle, Vector3D axis) : this(angle, axis, Point3D.Origin) { }

        public Rotation(double angle, Vector3D axis, Point3D center)
        {
            base.Rotation(angle, axis, center);
        }

        /// <summary>The rotation about <paramref name="center"/> that turns direction <paramref name="from"/> onto <paramref name="to"/>.</summary>
        public Rotation(Vector3D from, Vector3D to, Point3D center)
        {
            base.Rotation(from, to, center);
        }
    }
}
