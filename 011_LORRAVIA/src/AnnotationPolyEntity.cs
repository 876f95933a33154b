/*
 * Draws a general polyline annotation, with an optional filled interior under the outline.
 * Hit-testing adds a hit when the query rectangle's centre falls inside a filled polygon. Helpers
 * draw centred text boxes, build a five-point closed rectangle, supply a dashed secondary pen, and
 * scale a font size to fit a width or height. The base is built without settings, and this class
 * applies them itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace LORRAVIA
{
    public class AnnotationPolyEntity : LORRAVIA2DPolylineEntity
    {
        protected const string DEFAULT_FONT_NAME = "Arial";
        /// <summary>
        /// Non-null only while isFilled is true; the settings update sets it to null when fill is
        /// turned off.
        /// </summary>
        protected SolidColorBrush backgroundBrush;
        protected Pen _secondaryPen;
        private StreamGeometry _streamGeometry;
        protected virtual bool isFilled { get; set; }

        public AnnotationPolyEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings) :
            base(polyline, node, context, null)
        {
            // This is a virtual call, so a derived override runs here before the derived
            // constructor body has run.
            DisplaySettingsUpdated(entDisplaySettings);
        }

        public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
        {
            var intersections = new List<EntityIntersectionContext>( base.Crosses(rect, insideOnly) );

            // The interior test uses the raw Points, not PointsForDrawing, and needs at least
            // three points to form an area; this hit is added alongside whatever the base found.
            if (isFilled && _polyline.Points.Count > 2)
            {
                var pts = _polyline.Points;
                if (BCGeometry.InsidePolygon(rect.Center(), pts, BCGeometry.eBCEdgeFlags.BC_EDGE_POINT_SEGMENT))
                    intersections.Add(new EntityIntersectionContext(this));
            }

            return intersections;
        }

        public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
        {
            if (entDisplaySettings != null)
            {
                if (entDisplaySettings is AnnotationPolylineDisplaySettings annPolyDisplaySettings)
                    set_drawingPen(annPolyDisplaySettings.lineColor, annPolyDisplaySettings.lineThickness);
            }

            // A second independent type check, so one settings object can set both the line pen
            // and the fill if it matches both types.
            if (entDisplaySettings != null)
            {
                if (entDisplaySettings is AnnotationFillablePolyDisplaySetttings fillPolyDisplaySettings)
                {
                    isFilled = fillPolyDisplaySettings.FillBackground;
                    if (isFilled)
                    {
                        backgroundBrush = new SolidColorBrush(fillPolyDisplaySettings.FillColor);
                        backgroundBrush.Freeze();
                    }
                    else
                        backgroundBrush = null;
                }
            }
        }

        public void DrawTextWithBackground(string input_text, Point textPoint, Pen pen, Brush text_brush, Brush background_brush, Typeface font, double fontSize, DrawingContext context, DBTransform transform, double padding = 3)
        {
            // The text is measured with the current culture and the transform's DPI, then moved up
            // and left by half its size so textPoint becomes its centre.
            var formattedText = new FormattedText(input_text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, font, fontSize, text_brush, transform.GetDPI());
            textPoint.X -= (formattedText.Width) / 2.0;
            textPoint.Y -= (formattedText.Height) / 2.0;

            context.DrawRectangle(background_brush, pen, DrawingOverlay.GetTextboxRect(textPoint, formattedText, padding));
            context.DrawText(formattedText, textPoint);
        }

        /// <summary>
        /// Returns a closed outline whose first point is repeated at the end; for (0,0) and (2,1)
        /// it gives (0,0), (0,1), (2,1), (2,0), (0,0).
        /// </summary>
        protected static IList<LORRAVIA2DPoint> GetCrossPointsAsRectangle(LORRAVIA2DPoint p1, LORRAVIA2DPoint p2)
        {
            var PointsList = new List<LORRAVIA2DPoint>();
            PointsList.Add(p1);
            PointsList.Add(new LORRAVIA2DPoint(p1.X, p2.Y));
            PointsList.Add(p2);
            PointsList.Add(new LORRAVIA2DPoint(p2.X, p1.Y));
            PointsList.Add(p1);
            return PointsList;
        }

        /// <summary>
        /// Caches a dashed copy of drawingPen (3 units on and 6 off, scaled by pen thickness) and
        /// rebuilds it when absent or when both brushes are solid and their colours differ. A
        /// change in thickness alone keeps the cached pen.
        /// </summary>
        protected virtual Pen GetSecondaryPen()
        {
            if (Node != null)
            {
                var pen = drawingPen;
                if (_secondaryPen == null || (_secondaryPen.Brush is SolidColorBrush solidBrush && pen.Brush is SolidColorBrush penBrush && solidBrush.Color != penBrush.Color))
                {
                    _secondaryPen = new Pen(pen.Brush, pen.Thickness);
                    var dash = new DashStyle(new double[] { 3, 6 }, 0);
                    _secondaryPen.DashStyle = dash;
                    _secondaryPen.Freeze();
                }
            }
            // When there is no Node and nothing is cached, the base line pen is used instead.
            return _secondaryPen ?? GetBaseLinePen();
        }

        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            if (isFilled)
            {
                var points = _polyline.Points;
                if (_streamGeometry == null)
                {
                    _streamGeometry = new StreamGeometry();
                }
                _streamGeometry.Clear();
                // The figure starts at the first point, is closed and filled, and uses unstroked
                // segments, so only the fill comes from this geometry. The outline comes from
                // DrawLine afterward and sits on top of the fill.
                using (var sgCtx = _streamGeometry.Open())
                {
                    var pts = new List<Point>();
                    pts.Capacity = points.Count - 1;
                    for (int i = 1; i < points.Count; ++i)
                    {
                        pts.Add(transform.to_device_point(points[i], false));
                    }
                    sgCtx.BeginFigure(transform.to_device_point(points[0], false), true, true);
                    sgCtx.PolyLineTo(pts, false, false);
                }
                context.DrawGeometry(backgroundBrush, null, _streamGeometry);
            }

            DrawLine(context, transform);

            if (IsSelected)
                DrawVertices(context, transform);
        }

        /// <summary>
        /// The default yields no label strings; subclasses such as the measure entity override it
        /// to return their text.
        /// </summary>
        public virtual int get_text_strings(out IList<string> strings, IList<LORRAVIA2DPoint> points)
        {
            strings = new List<string>();
            return strings.Count;
        }

        /// <summary>
        /// Measures the text one point smaller (if too wide) or larger, then scales the font size.
        /// For width 200, max 100 and size 10, measuring at 9 gives, say, width 180: 10 × (0.9 / 2)
        /// = 4.5, then × 0.9 = 4.05. The result never drops below 1.
        /// </summary>
        protected static double getScaledFontSize(string text, double originalWidth, double originalMaxTextWidth, double originalFontSize, Typeface typeFace, DBTransform transform )
        {
            double newSize;

            var updateSign = originalWidth > originalMaxTextWidth ? -1 : 1;
            var formattedText = new FormattedText( text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, originalFontSize + updateSign * 1, null, transform.GetDPI());
            var widthRatio = formattedText.Width / originalWidth;
            var viewToEntityRatio = originalWidth / originalMaxTextWidth;
            newSize = originalFontSize * (widthRatio / viewToEntityRatio);

            newSize *= 0.9;
            newSize = Math.Max(1.0, newSize);

            return newSize;
        }

        /// <summary>
        /// Same scaling as getScaledFontSize but driven by measured text height against the maximum
        /// height.
        /// </summary>
        protected static double getScaledFontSizeHeight(string text, double originalHeight, double originalMaxTextHeight, double originalFontSize, Typeface typeFace, DBTransform transform)
        {
            double newSize;

            var updateSign = originalHeight > originalMaxTextHeight ? -1 : 1;
            var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, originalFontSize + updateSign * 1, null, transform.GetDPI());
            var heightRatio = formattedText.Height / originalHeight;
            var viewToEntityRatio = originalHeight / originalMaxTextHeight;
            newSize = originalFontSize * (heightRatio / viewToEntityRatio);

            newSize *= 0.9;
            newSize = Math.Max(1.0, newSize);

            return newSize;
        }
    }
}
