// Stand-in for devDept.Geometry.Mirror (outside library not served by any registry):
// the reflection through a plane.
namespace devDept.Geometry
{
    public class Mirror : Transformation
    {
        public Mirror(Plane plane)
        {
            base.Mirror(plane.Origin, plane.AxisZ);
        }
    }
}
