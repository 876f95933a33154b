/*
 * Adorner that draws numbered tick lines across the adorned element, one slot per item for
 * numItems items. It always writes "1" at the left edge and numItems at the right edge. Between
 * them it places translucent lines with labels at a step of one tenth of numItems, and stops once
 * a label would run into either end label. It ignores hit testing.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Converters;
using System.Windows.Documents;
using DefaultTool = LORRAVIA.Simple2DTool;
using System.Globalization;

namespace LORRAVIA
{
  public class StageLinesAdorner : Adorner
  {
    public static readonly Color textColour = Colors.Black;
    public static readonly Color lineColour = Colors.Black;
    public int numItems;
    public StageLinesAdorner(UIElement adornedElement) : base(adornedElement)
    {
      this.IsHitTestVisible = false;
      this.numItems = 1;
    }
    protected override void OnRender(DrawingContext drawingContext)
    {
      var linefillcol = new SolidColorBrush(lineColour);
      linefillcol.Opacity = 0.2;
      var textfillcol = new SolidColorBrush(textColour);

      var desiredSize = new Rect(AdornedElement.DesiredSize);
      var actualSize = new Rect(AdornedElement.RenderSize);

      // The pen width is zero, so each tick line shows only through its 20% opacity fill.
      var col = new Pen(new SolidColorBrush(lineColour), 0.0);
      double desiredlineWidth = 2.0;
      double lineHeight = AdornedElement.RenderSize.Height;
      // Integer division picks the step: 25 items give 2, so lines appear at items 3, 5, 7 and so
      // on.
      int interval = Convert.ToInt32(this.numItems / 10);
      if(interval == 0)
      {
        // Below ten items the step is 1, so every item after the first is labelled.
        interval = 1;
      }



      // measure items to write at start and end first
      var itemnumStrStart = new FormattedText("1", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, DrawingOverlay.OverlayTypeface, 12, textfillcol, VisualTreeHelper.GetDpi(this).PixelsPerDip);
      var itemnumStrEnd = new FormattedText(this.numItems.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, DrawingOverlay.OverlayTypeface, 12, textfillcol, VisualTreeHelper.GetDpi(this).PixelsPerDip);
      drawingContext.DrawText(itemnumStrStart, new Point(0, actualSize.Bottom / 2));
      for (int i = 1 + interval; i <= this.numItems; i += interval)
      {
        // This is the centre of slot i: with a width of 500 and 25 items each slot is 20 wide, so
        // item 3 sits at 50.
        double pos = actualSize.Width / this.numItems * (i - 0.5);
        var itemnumStr = new FormattedText(i.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, DrawingOverlay.OverlayTypeface, 12, textfillcol, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        // Stops at the first label that would overlap the right-hand end label or start inside the
        // left-hand one. Later labels lie further right, so none of them would fit either.
        if (pos + itemnumStr.Width > actualSize.Width - itemnumStrEnd.Width || pos < itemnumStrStart.Width)
        {
          break;
        }

        // desiredSize is built from a size alone, so its Top is 0 and the line spans the full
        // rendered height.
        drawingContext.DrawRectangle(linefillcol, col, new Rect(pos - desiredlineWidth / 2, desiredSize.Top, desiredlineWidth, lineHeight));
        drawingContext.DrawText(itemnumStr, new Point(pos-itemnumStr.Width/2, actualSize.Bottom / 2));
      }
      drawingContext.DrawText(itemnumStrEnd, new Point(actualSize.Width-itemnumStrEnd.Width, actualSize.Bottom / 2));
    }
  }
}
