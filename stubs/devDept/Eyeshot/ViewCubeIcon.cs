// Stand-in for devDept.Eyeshot.ViewCubeIcon (outside library not served by any registry): a viewport's view cube as plain state (position, labels, colours); it is never drawn, so it covers no part of the screen.
using System.Drawing;

namespace devDept.Eyeshot
{

    public class ViewCubeIcon
    {
        public ViewCubeIcon()
        {
        }

        public ViewCubeIcon(coordinateSystemPositionType position, bool visible, Color highlightColor, bool showRing,
            string frontLabel, string backLabel, string leftLabel, string rightLabel, string topLabel, string bottomLabel,
            Color frontColor, Color backColor, Color leftColor, Color rightColor, Color topColor, Color bottomColor,
            char southRingLabel, char northRingLabel, char westRingLabel, char eastRingLabel, bool lighting,
            Color textColor, Color edgeColor, int size, bool showPopup, bool swapTopBottomInPopup,
            Bitmap frontImage, Bitmap rightImage, Bitmap backImage, Bitmap leftImage, Bitmap topImage, Bitmap bottomImage, bool showButtons)
        {
            Position = position;
            Visible = visible;
            HighlightColor = highlightColor;
            FrontColor = frontColor;
            BackColor = backColor;
            LeftColor = leftColor;
            RightColor = rightColor;
            TopColor = topColor;
            BottomColor = bottomColor;
            TextColor = textColor;
            EdgeColor = edgeColor;
            Size = size;
        }

        public coordinateSystemPositionType Position { get; set; } = coordinateSystemPositionType.TopRight;

        public bool Visible { get; set; } = true;

        public int Size { get; set; } = 120;

        public Color HighlightColor { get; set; } = Color.OrangeRed;

        public Color FrontColor { get; set; } = Color.Gray;

        public Color BackColor { get; set; } = Color.Gray;

        public Color LeftColor { get; set; } = Color.Gray;

        public Color RightColor { get; set; } = Color.Gray;

        public Color TopColor { get; set; } = Color.Gray;

        public Color BottomColor { get; set; } = Color.Gray;

        public Color FrontRingColor { get; set; } = Color.Gray;

        public Color BackRingColor { get; set; } = Color.Gray;

        public Color LeftRingColor { get; set; } = Color.Gray;

        public Color RightRingColor { get; set; } = Color.Gray;

        public Color TextColor { get; set; } = Color.White;

        public Color EdgeColor { get; set; } = Color.Black;

        /// <summary>The cube's screen rectangle in a viewport; it is never drawn, so it is empty.</summary>
        public Rectangle GetBounds(Viewport viewport)
        {
            return Rectangle.Empty;
        }

        /// <summary>Whether a screen point lies on the cube; it is never drawn, so none does.</summary>
        public bool Contains(Point mousePosition)
        {
            return false;
        }
    }
}
