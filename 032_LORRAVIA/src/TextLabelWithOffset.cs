using System.Drawing;
using Point3D = devDept.Geometry.Point3D;
using devDept.Eyeshot.Labels;
using Point = System.Windows.Point;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    /// <summary>
    ///  CAD can do an offset BUT restricted to 9 different offset and only for the border.
    ///  Simply need an offset working for all the label
    /// </summary>
    public class TextLabelWithOffset : OutlinedText
    {
        public bool is_nodal;
        public bool is_custom;

        public Point2D offset_;

        /// <summary>
        /// Ensures that the label render offset is correct.
        /// </summary>
        public override void Draw(RenderContextBase renderContext)
        {
            // A custom offset is used only when one was supplied; otherwise nodal labels sit 12
            // pixels along Y and others move 12 along X and -12 along Y.
            if (is_custom && offset_ != null)
            {
                // Offset components are truncated to whole pixels, so 3.7 becomes 3.
                DrawWithOffset(renderContext, (int)offset_.X, (int)offset_.Y);
            }
            else if (is_nodal)
            {
                DrawWithOffset(renderContext, 0, 12);
            }                
            else            
            {
                DrawWithOffset(renderContext, 12, -12);
            }
        }

        public TextLabelWithOffset(Point3D pt, string text, Font textFont, Color textColor, Color outtextColor) : base(pt, text, textFont, textColor, outtextColor, ContentAlignment.MiddleCenter)
        {
            is_nodal = false;
            is_custom = false;
        }
        /// <summary>
        /// This overload always marks the label as custom, so the supplied offset takes precedence
        /// over the nodal setting.
        /// </summary>
        public TextLabelWithOffset(Point3D pt, string text, Font textFont, Color textColor, Color outtextColor, Point2D offset_point) : base(pt, text, textFont, textColor, outtextColor, ContentAlignment.MiddleCenter)
        {
            is_nodal = false;
            is_custom = true;
            this.offset_ = offset_point;
        }
    }
}
