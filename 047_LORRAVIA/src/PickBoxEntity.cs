/*
 * Draws a rectangle outline at the pick box for the last mouse point; each mouse move stores that
 * point and raises EntityVisualizationChanged so the holder redraws this entity.
 */
using System.Windows;
using System.Windows.Media;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class PickBoxEntity : RFC2DNonIntersectableEntity
    {
        private Point _mousePoint;

        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            //this is the current active bounding box
            Rect dwrect = transform.GetDevicePickBoxFromWorldPoint(_mousePoint);

            var wPen = ThemeControl.CurrentModePenDictionary["PolylineVertices"];

            context.DrawRectangle(null, wPen, dwrect);
        }

        public void OnViewportMouseMove(Point pt)
        {
            this._mousePoint = pt;
            // With no handler attached the point is still stored but no redraw is requested.
            this.EntityVisualizationChanged?.Invoke(this);
        }
    }
}
