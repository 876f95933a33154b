// Stand-in for devDept.Eyeshot.Labels.LeaderAndText (outside library not served by any registry): a text label with a leader line as plain state; it is never drawn.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot.Labels
{

    public class LeaderAndText : TextOnly
    {
        public LeaderAndText(Point3D anchorPoint, string text, Font font, Color color, Vector2D offset)
            : base(anchorPoint, text, font, color, offset)
        {
        }

        public LeaderAndText(Point3D anchorPoint, string text, Font font, Color color, double offsetX, double offsetY)
            : base(anchorPoint, text, font, color, new Vector2D(offsetX, offsetY))
        {
        }

        public LeaderAndText(LeaderAndText another)
            : base(another)
        {
        }

        public override object Clone()
        {
            return new LeaderAndText(this);
        }
    }
}
