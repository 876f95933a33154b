// Stand-in for devDept.Geometry.Translation (outside library not served by any registry):
// the transformation that moves every point by the same displacement.
namespace devDept.Geometry
{
    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz)
        {
            base.Translation(dx, dy, dz);
        }

        public Translation(double dx, double dy) : this(dx, dy, 0) { }

        public Translation(Vector3D delta) : this(delta.X, delta.Y, delta.Z) { }
    }
}
