// Stand-in for devDept.Eyeshot.Labels.TextOnly (outside library not served by any registry): a text label as plain state; it is never drawn.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot.Labels
{

    public class TextOnly : Label
    {
        public TextOnly(Point3D anchorPoint, string text, Font font, Color color)
            : this(anchorPoint, text, font, color, new Vector2D(0, 0))
        {
        }

        public TextOnly(Point3D anchorPoint, string text, Font font, Color color, Vector2D offset)
            : base(anchorPoint)
        {
            Text = text;
            Font = font;
            Color = color;
            Offset = offset;
        }

        public TextOnly(TextOnly another)
            : base(another)
        {
            Text = another.Text;
            Font = another.Font;
            Offset = another.Offset;
        }

        public string Text { get; set; }

        public Font Font { get; set; }

        public Vector2D Offset { get; set; }

        public override object Clone()
        {
            return new TextOnly(this);
        }
    }
}
