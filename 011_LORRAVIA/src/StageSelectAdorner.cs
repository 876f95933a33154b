/*
 * Adorner that draws a translucent highlight band. The band is percentWidth of the adorned
 * element's width, is centred on mousePosition.X and is clamped to stay inside the element. It
 * ignores hit testing.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Converters;
using System.Windows.Documents;
using DefaultTool = LORRAVIA.Simple2DTool;

namespace LORRAVIA
{
  public class StageSelectAdorner : Adorner
  {
    public static readonly Color selectColour = Colors.CornflowerBlue;
    public Point mousePosition;
    public double percentWidth;
    public StageSelectAdorner(UIElement adornedElement, double initialPercentWidth) : base(adornedElement)
    {
      this.IsHitTestVisible = false;
      this.percentWidth = initialPercentWidth;
      this.mousePosition = new Point(0, 0);
    }
    protected override void OnRender(DrawingContext drawingContext)
    {
      var desiredSize = new Rect(AdornedElement.DesiredSize);

      var fillcol = new SolidColorBrush(selectColour);
      fillcol.Opacity = 0.4;
      var col = new Pen(new SolidColorBrush(selectColour), 0.5);

      var selectRectWidth = AdornedElement.RenderSize.Width * this.percentWidth;
      var selectRectHeight = AdornedElement.RenderSize.Height;

      // With a width of 400 and percentWidth 0.25 the band is 100 wide: a mouse x of 30 gives a
      // left edge of 0, and a mouse x of 390 gives a left edge of 300.
      var selectRectLeft = Math.Min(AdornedElement.RenderSize.Width - selectRectWidth, Math.Max(this.mousePosition.X - selectRectWidth / 2, 0));

      drawingContext.DrawRectangle(fillcol, col, new Rect(selectRectLeft, desiredSize.Top, selectRectWidth, selectRectHeight));
    }
  }
}
