// Stand-in for devDept.Geometry.PointRGB (outside library not served by any registry):
// a 3D point with a colour (red, green, blue bytes), as in a coloured point cloud.
using System.Drawing;

namespace devDept.Geometry
{
    public class PointRGB : Point3D
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public PointRGB() { }

        public PointRGB(double x, double y, double z, byte r, byte g, byte b) : base(x, y, z)
        {
            R = r;
            G = g;
            B = b;
        }

        public PointRGB(PointRGB other) : this(other.X, other.Y, other.Z, other.R, other.G, other.B) { }

        public PointRGB(double x, double y, double z, Color color) : this(x, y, z, color.R, color.G, color.B) { }

        public Color Color
        {
            get => Color.FromArgb(R, G, B);
            set
            {
                R = value.R;
                G = value.G;
                B = value.B;
            }
        }

        public override object Clone() => new PointRGB(X, Y, Z, R, G, B);
    }
}
