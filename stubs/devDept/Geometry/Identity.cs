// Stand-in for devDept.Geometry.Identity (outside library not served by any registry):
// the transformation that leaves every point where it is.
namespace devDept.Geometry
{
    public class Identity : Transformation
    {
        public Identity() : base(1.0) { }
    }
}
