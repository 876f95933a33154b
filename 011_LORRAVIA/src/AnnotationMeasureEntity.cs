/*
 * Draws a measurement annotation: the line between the first two points, optional arrowheads, and
 * a label with length and angle centred on the segment's midpoint. Labeled settings are applied
 * first, then the measure line pen. get_text_strings builds the single label string, and
 * DrawEntity draws it only when exactly one string comes back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace LORRAVIA
{
    // Measure
    public class AnnotationMeasureEntity : AnnotationLabeledEntity
    {
        public AnnotationMeasureEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings) : base(polyline, node, context, entDisplaySettings)
        {
            // Re-applies settings because the labeled base constructor body reset the label pens,
            // brush, font and format to defaults after the first virtual call.
            DisplaySettingsUpdated(entDisplaySettings);
        }

        public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
        {
            // Base first so label style and arrow flags are set, then the measure-specific line
            // pen.
            base.DisplaySettingsUpdated(entDisplaySettings);
            if (entDisplaySettings != null)
            {
                if (entDisplaySettings is AnnotationMeasureDisplaySettings measureDisplaySettings)
                {
                    set_drawingPen(measureDisplaySettings.lineColor, measureDisplaySettings.lineThickness);
                }
            }
        }

        public override int get_text_strings(out IList<string> strings, IList<LORRAVIA2DPoint> points)
        {
            strings = new List<string>();

            var pt1 = points[0];
            var pt2 = points[1];
            var M = get_dimension_value(pt1, pt2);
            var A = get_dimension_angle(pt1, pt2);
            // For points (0,0) and (3,4) with two decimals, the length part reads "L = 5.00" plus
            // the short unit label; the unit and degree sign are empty when showUnits is false,
            // and a missing context or units object also leaves the unit empty.
            strings.Add( String.Format("L = {0}{2}\nAngle = {1}{3}", FormattedVal(M), FormattedVal(A), showUnits ? _viewContext?.Units?.length(Units.LabelLength.SHORT) : "", showUnits ? "°" : "" ) );
            return strings.Count;
        }

        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            var points = _polyline.PointsForDrawing;
            if (points.Count > 1)
            {
                DrawLine(context, transform);

                // draw arrow
                var pt1 = points[0];
                var pt2 = points[1];

                DrawArrowHeads(context, transform, pt1, pt2, arrowHead1SG, arrowHead2SG);

                var p1 = pt1.GetDevicePoint(transform);
                var p2 = pt2.GetDevicePoint(transform);
                // The midpoint is taken in device space; DrawTextWithBackground then shifts by
                // half the text size so the label box is centred on it.
                var textPoint = new Point((p1.X + p2.X) / 2.0, (p1.Y + p2.Y) / 2.0);
                if (get_text_strings(out IList<string> strings, points) == 1)
                {
                    DrawTextWithBackground(strings[0], textPoint, labelBorderPen, labelTextBrush, labelBackgroundPen?.Brush, typeFace, fontSize, context, transform);
                }

                if (IsSelected)
                {
                    DrawVertices(context, transform);
                }
            }
        }
    }

}
