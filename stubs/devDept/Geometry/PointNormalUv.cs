// Stand-in for devDept.Geometry.PointNormalUv (outside library not served by any registry):
// a mesh vertex that also carries a normal and texture coordinates. The suite only tests for it
// (to rebuild such vertices as plain points), so it adds nothing to Point3D here.
namespace devDept.Geometry
{
    public class PointNormalUv : Point3D
    {
    }
}
