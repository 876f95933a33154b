using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Marks the upper right corner of an element with a small orange triangle, for example to
    /// show that a filter behind a button is active.
    /// </summary>
    public class OrangeUpperCornerAdorner : Adorner
    {
        private const double SIZE = 8.0;

        public OrangeUpperCornerAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = AdornedElement.RenderSize.Width;
            var triangle = new StreamGeometry();
            using (StreamGeometryContext ctx = triangle.Open())
            {
                ctx.BeginFigure(new Point(width - SIZE, 0), true, true);
                ctx.LineTo(new Point(width, 0), true, false);
                ctx.LineTo(new Point(width, SIZE), true, false);
            }
            triangle.Freeze();
            drawingContext.DrawGeometry(Brushes.Orange, null, triangle);
        }
    }
}
