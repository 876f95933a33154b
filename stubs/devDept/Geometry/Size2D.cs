// Stand-in for devDept.Geometry.Size2D (outside library not served by any registry):
// a width (X) and height (Y), as of a rectangle given by its corners.
namespace devDept.Geometry
{
    public class Size2D : Point2D
    {
        public Size2D() { }

        public Size2D(double x, double y) : base(x, y) { }

        /// <summary>The size of the rectangle from <paramref name="min"/> to <paramref name="max"/>.</summary>
        public Size2D(Point2D min, Point2D max) : base(max.X - min.X, max.Y - min.Y) { }

        public override object Clone() => new Size2D(X, Y);
    }
}
