// Stand-in for devDept.Geometry.Scaling (outside library not served by any registry):
// a scaling along the world axes about the origin or a fixed point.
namespace devDept.Geometry
{
    public class Scaling : Transformation
    {
        public Scaling(double factor) : this(Point3D.Origin, factor, factor, factor) { }

        public Scaling(double sx, double sy, double sz) : this(Point3D.Origin, sx, sy, sz) { }

        public Scaling(Point3D center, double factor) : this(center, factor, factor, factor) { }

        public Scaling(Point3D center, double sx, double sy, double sz)
        {
            base.Scaling(center, sx, sy, sz);
        }
    }
}
