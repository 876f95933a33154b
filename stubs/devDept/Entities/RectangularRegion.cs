// Stand-in for devDept.Eyeshot.Entities.RectangularRegion (outside library not served by any registry):
// the region of an axis-aligned rectangle in the XY plane, from its corner (x, y) and its width and height.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class RectangularRegion : Region
    {
        public RectangularRegion(double x, double y, double width, double height)
            : base(new LinearPath(Plane.XY, new[] { new Point2D(x, y), new Point2D(x + width, y), new Point2D(x + width, y + height), new Point2D(x, y + height), new Point2D(x, y) }), Plane.XY)
        {
        }
    }
}
