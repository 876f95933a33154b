// Stand-in for devDept.Eyeshot.OriginSymbol (outside library not served by any registry): a viewport's origin symbol as plain state; it is never drawn.
using System.Drawing;

namespace devDept.Eyeshot
{

    public class OriginSymbol
    {
        public OriginSymbol()
    {
    }

    public OriginSymbol(int size, originSymbolStyleType styleMode, Color labelColor, Color arrowColorX, Color arrowColorY, Color arrowColorZ,
        string labelOrigin, string labelAxisX, string labelAxisY, string labelAxisZ, bool lighting, Font labelFont, bool visible)
    {
        Size = size;
        StyleMode = styleMode;
        LabelColor = labelColor;
        ArrowColorX = arrowColorX;
        ArrowColorY = arrowColorY;
        ArrowColorZ = arrowColorZ;
        LabelOrigin = labelOrigin;
        LabelAxisX = labelAxisX;
        LabelAxisY = labelAxisY;
        LabelAxisZ = labelAxisZ;
        Lighting = lighting;
        LabelFont = labelFont ?? LabelFont;
        Visible = visible;
    }

    /// <summary>The standard origin symbol: a ball with red, green and blue axis arrows labelled X, Y and Z.</summary>
        public static OriginSymbol GetDefaultOriginSymbol()
        {
            return new OriginSymbol();
        }

        public bool Visible { get; set; } = true;

        public int Size { get; set; } = 10;

        public originSymbolStyleType StyleMode { get; set; } = originSymbolStyleType.Ball;

        public bool Lighting { get; set; }

        public Color LabelColor { get; set; } = Color.Black;

        public Color ArrowColorX { get; set; } = Color.Red;

        public Color ArrowColorY { get; set; } = Color.Green;

        public Color ArrowColorZ { get; set; } = Color.Blue;

        public string LabelOrigin { get; set; } = "Origin";

        public string LabelAxisX { get; set; } = "X";

        public string LabelAxisY { get; set; } = "Y";

        public string LabelAxisZ { get; set; } = "Z";

        public Font LabelFont { get; set; } = new Font("Tahoma", 8.25f);
    }
}
