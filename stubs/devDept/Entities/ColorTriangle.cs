// Stand-in for devDept.Geometry.ColorTriangle (outside library not served by any registry): an index triangle with
// its own colour (red, green and blue bytes).
using System.Drawing;

namespace devDept.Geometry
{
    public class ColorTriangle : IndexTriangle
    {
        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public ColorTriangle() { }

        public ColorTriangle(int v1, int v2, int v3, byte r, byte g, byte b) : base(v1, v2, v3)
        {
            R = r;
            G = g;
            B = b;
        }

        public ColorTriangle(int v1, int v2, int v3, Color color) : this(v1, v2, v3, color.R, color.G, color.B) { }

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
    }
}
