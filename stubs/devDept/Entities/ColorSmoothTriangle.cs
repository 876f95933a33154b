// Stand-in for devDept.Geometry.ColorSmoothTriangle (outside library not served by any registry): a smooth triangle
// (with normal indices) that has its own colour.
using System.Drawing;

namespace devDept.Geometry
{
    public class ColorSmoothTriangle : SmoothTriangle
    {
        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public ColorSmoothTriangle() { }

        public ColorSmoothTriangle(int v1, int v2, int v3, int n1, int n2, int n3, Color color) : base(v1, v2, v3, n1, n2, n3)
        {
            R = color.R;
            G = color.G;
            B = color.B;
        }
    }
}
