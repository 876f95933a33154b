// Stand-in for devDept.Geometry.Size3D (outside library not served by any registry):
// the extent along X, Y and Z of a box given by its corners (a Point3D holding the three sizes).
using System;

namespace devDept.Geometry
{
    public class Size3D : Point3D
    {
        public Size3D() { }

        public Size3D(double x, double y, double z) : base(x, y, z) { }

        /// <summary>The size of the box from <paramref name="min"/> to <paramref name="max"/>.</summary>
        public Size3D(Point3D min, Point3D max) : base(max.X - min.X, max.Y - min.Y, max.Z - min.Z) { }

        /// <summary>The length of the box diagonal.</summary>
        public double Diagonal => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>The largest of the three extents.</summary>
        public double Max => Math.Max(X, Math.Max(Y, Z));

        /// <summary>The smallest of the three extents.</summary>
        public double Min => Math.Min(X, Math.Min(Y, Z));

        /// <summary>The X and Y extents as a 2D value.</summary>
        public Point2D Point2D => new Point2D(X, Y);

        public override object Clone() => new Size3D(X, Y, Z);

        public override string ToString() => string.Format("{0} x {1} x {2}", X, Y, Z);
    }
}
