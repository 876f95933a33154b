using System.Drawing;
using devDept.Geometry;

namespace Slide3
{
    /// <summary>
    /// A triangle of the inset mesh with its two colours: the side colour of the cut walls
    /// (SolidColor) and the colour of the material at the column base (MaterialColor).
    /// </summary>
    public class InsetColourTriangle : IndexTriangle
    {
        public Color SolidColor;
        public Color MaterialColor;

        public InsetColourTriangle() : base(0, 0, 0)
        {
        }

        public InsetColourTriangle(int v1, int v2, int v3, Color solidColor, Color materialColor) : base(v1, v2, v3)
        {
            SolidColor = solidColor;
            MaterialColor = materialColor;
        }
    }
}
