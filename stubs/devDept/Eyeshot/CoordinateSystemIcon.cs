// Stand-in for devDept.Eyeshot.CoordinateSystemIcon (outside library not served by any registry): a viewport's coordinate system icon as plain state; it is never drawn.
using System.Drawing;

namespace devDept.Eyeshot
{

    public class CoordinateSystemIcon
    {
        public CoordinateSystemIcon()
        {
        }

        public CoordinateSystemIcon(Color labelColor, Color arrowColorX, Color arrowColorY, Color arrowColorZ, string labelOrigin,
            string labelAxisX, string labelAxisY, string labelAxisZ, bool visible, coordinateSystemPositionType position, int size, bool lighting)
        {
            LabelColor = labelColor;
            ArrowColorX = arrowColorX;
            ArrowColorY = arrowColorY;
            ArrowColorZ = arrowColorZ;
            LabelOrigin = labelOrigin;
            LabelAxisX = labelAxisX;
            LabelAxisY = labelAxisY;
            LabelAxisZ = labelAxisZ;
            Visible = visible;
            Position = position;
            Size = size;
            Lighting = lighting;
        }

        public bool Visible { get; set; } = true;

        public coordinateSystemPositionType Position { get; set; } = coordinateSystemPositionType.BottomLeft;

        public int Size { get; set; } = 20;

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
