// Stand-in for devDept.Eyeshot.Labels.OutlinedText (outside library not served by any registry): a text label drawn with an outline colour around the letters, as plain state; it is never drawn.
using System.Drawing;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot.Labels
{

    public class OutlinedText : TextOnly
    {
        public OutlinedText(Point3D anchorPoint, string text, Font font, Color color, Color outlineColor, ContentAlignment alignment)
            : base(anchorPoint, text, font, color)
        {
            OutlineColor = outlineColor;
            Alignment = alignment;
        }

        public OutlinedText(OutlinedText another)
            : base(another)
        {
            OutlineColor = another.OutlineColor;
        }

        public Color OutlineColor { get; set; }

        /// <summary>Draws the label shifted by the given pixels; there is no graphics device, so nothing is drawn.</summary>
        protected void DrawWithOffset(RenderContextBase renderContext, int offsetX, int offsetY)
        {
        }

        public override object Clone()
        {
            return new OutlinedText(this);
        }
    }
}
