using System.Windows;
using System.Windows.Media;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The rubber band of a window picked with the mouse (zoom window, assign window): the outline
    /// of a world rectangle, drawn while the rectangle is set and not empty.
    /// </summary>
    public class SelectionWindowEntity : RFC2DNonIntersectableEntity
    {
        protected LORRAVIA2DRect _rect;

        public SelectionWindowEntity(LORRAVIA2DRect rect)
        {
            _rect = rect;
        }

        /// <summary>
        /// Takes the new rectangle (null or empty hides the window) and asks for a redraw.
        /// </summary>
        public void UpdateRect(LORRAVIA2DRect rect)
        {
            _rect = rect;
            EntityVisualizationChanged?.Invoke(this);
        }

        /// <summary>
        /// The current rectangle (empty while no window is shown).
        /// </summary>
        public LORRAVIA2DRect GetRect()
        {
            return _rect ?? LORRAVIA2DRect.Empty;
        }

        protected virtual Pen GetPen()
        {
            return ThemeControl.CurrentModePenDictionary["BlueHighlight"];
        }

        protected virtual Brush GetFill()
        {
            return null;
        }

        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            if (_rect == null || _rect.IsEmpty || _rect.AnyInfinity() || _rect.AnyNaN())
                return;

            Point corner1 = transform.to_device_point(_rect.TopLeft());
            Point corner2 = transform.to_device_point(_rect.BottomRight());
            context.DrawRectangle(GetFill(), GetPen(), new Rect(corner1, corner2));
        }
    }
}
