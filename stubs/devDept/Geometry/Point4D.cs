// Stand-in for devDept.Geometry.Point4D (outside library not served by any registry):
// a 3D point that carries a fourth value W (a weight or a data value); distances use X, Y, Z only.
using System.Globalization;

namespace devDept.Geometry
{
    public class Point4D : Point3D
    {
        public double W { get; set; }

        public Point4D() { }

        public Point4D(double x, double y) : base(x, y, 0) { }

        public Point4D(double x, double y, double z) : base(x, y, z) { }

        public Point4D(double x, double y, double z, double w) : base(x, y, z)
        {
            W = w;
        }

        /// <summary>The point's coordinates, with W = 0 (or the other point's W when it is a Point4D).</summary>
        public Point4D(Point3D other) : this(other.X, other.Y, other.Z, other is Point4D p4 ? p4.W : 0) { }

        public override object Clone() => new Point4D(X, Y, Z, W);

        public override bool Equals(Point2D other) => base.Equals(other) && W.Equals(((Point4D)other).W);

        public override int GetHashCode() => base.GetHashCode() * 397 ^ W.GetHashCode();

        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{0}, {1}, {2}, {3}", X, Y, Z, W);
    }
}
