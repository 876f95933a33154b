using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Represents an entity (drawable item) for an angular annotation line.
    /// </summary>
    public class AnnotationDimAngleEntity : AnnotationLabeledEntity
    {
        /// <summary>
        /// The arc fraction
        /// </summary>
        private const double ARC_FRACTION = .75;
        /// <summary>
        /// These flags stay false unless the settings are AnnotationDimAngleDisplaySettings.
        /// </summary>
        private bool drawObjectLines;
        private bool drawDimensionLines;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnotationDimAngleEntity"/> class.
        /// </summary>
        /// <param name="polyline">The polyline.</param>
        /// <param name="node">The node.</param>
        /// <param name="context">The context.</param>
        /// <param name="entDisplaySettings">The ent display settings.</param>
        public AnnotationDimAngleEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings)
                    : base(polyline, node, context, entDisplaySettings)
        {
            // Called again here so the flags take their values from the initial settings.
            DisplaySettingsUpdated(entDisplaySettings);
        }

        /// <summary>
        /// Informs the entity that its display settings have been updated.
        /// </summary>
        /// <param name="entDisplaySettings">The ent display settings.</param>
        public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
        {
            base.DisplaySettingsUpdated(entDisplaySettings);

            if (entDisplaySettings != null)
            {
                if ((entDisplaySettings as AnnotationDimAngleDisplaySettings) is AnnotationDimAngleDisplaySettings axisSettings)
                {
                    set_drawingPen(axisSettings.lineColor, axisSettings.lineThickness);

                    drawObjectLines = axisSettings.ObjectLines;
                    drawDimensionLines = axisSettings.DimensionLines;
                }
            }
        }

        /// <summary>
        /// Gets the formatted text label representations.
        /// </summary>
        /// <param name="strings">An array of strings.</param>
        /// <param name="points">Points containing values to convert.</param>
        /// <returns>Returns the number of strings.</returns>
        public override int get_text_strings(out IList<string> strings, IList<LORRAVIA2DPoint> points)
        {
            strings = new List<string>();

            // The second point is the vertex; this needs three points and throws with fewer.
            LORRAVIA2DPoint firstPoint = points[0];
            LORRAVIA2DPoint secondPoint = points[1];
            LORRAVIA2DPoint thirdPoint = points[2];

            double cosAngle = BCGeometry.GetCOSAngle(firstPoint, secondPoint, thirdPoint);
            // Rounding can push the cosine just past ±1, where Acos returns NaN; clamping keeps
            // the angle within 0 to 180 degrees.
            cosAngle = Math.Min(cosAngle, 1.0);
            cosAngle = Math.Max(cosAngle, -1.0);

            // The factor turns radians into degrees; for example, a cosine of 0 gives π/2, which
            // becomes 90.
            double theta = 57.29577951308232 * Math.Acos(cosAngle);

            strings.Add(string.Format("{0}{1}", FormattedVal(theta), showUnits ? "°" : ""));

            return strings.Count;
        }

        /// <summary>
        /// Gets the arc points.
        /// </summary>
        /// <param name="offStart">The off start.</param>
        /// <param name="offEnd">The off end.</param>
        /// <param name="textPoint">The text point.</param>
        /// <param name="pointsForDrawing">The points for drawing.</param>
        /// <returns></returns>
        protected SweepDirection GetArcPoints(ref LORRAVIA2DPoint offStart, ref LORRAVIA2DPoint offEnd, ref LORRAVIA2DPoint textPoint, IList<LORRAVIA2DPoint> pointsForDrawing)
        {
            SweepDirection direction = SweepDirection.Counterclockwise;

            // With two points or fewer the output points stay as they came in, null in every
            // caller here.
            if (pointsForDrawing.Count > 2)
            {
                offStart = new LORRAVIA2DPoint(pointsForDrawing[0]);
                offEnd = new LORRAVIA2DPoint(pointsForDrawing[2]);
                textPoint = new LORRAVIA2DPoint();

                // We need to compute the distances we are going to use to create the arc
                // Offset start is accurate, but offset end could be weird
                double length_start = offStart.DistanceTo(pointsForDrawing[1]);
                double length_end = offEnd.DistanceTo(pointsForDrawing[1]);

                // If either arm has zero length, the copies of the first and third points are
                // returned as they are, and the text point is left at its default.
                if (length_start == 0.0 || length_end == 0.0)
                {
                    return direction;
                }
                // The arc radius is 0.75 of the shorter arm; arms of 8 and 4 give a radius of 3,
                // so the arc always fits on both arms.
                double arcFrac = ARC_FRACTION;
                if (length_start < length_end)
                {
                    arcFrac *= length_start;
                }
                else
                {
                    arcFrac *= length_end;
                }
                double dim = arcFrac;

                offStart.X = pointsForDrawing[1].X;
                offStart.Y = pointsForDrawing[1].Y;

                offEnd.X = pointsForDrawing[1].X;
                offEnd.Y = pointsForDrawing[1].Y;

                // Move from the vertex along each arm's unit direction by the radius to get the
                // arc ends.
                offStart.X += dim * (pointsForDrawing[0].X - pointsForDrawing[1].X) / length_start;
                offStart.Y += dim * (pointsForDrawing[0].Y - pointsForDrawing[1].Y) / length_start;


                offEnd.X += dim * (pointsForDrawing[2].X - pointsForDrawing[1].X) / length_end;
                offEnd.Y += dim * (pointsForDrawing[2].Y - pointsForDrawing[1].Y) / length_end;


                double coffStart = Math.Atan2((pointsForDrawing[0].Y - pointsForDrawing[1].Y), (pointsForDrawing[0].X - pointsForDrawing[1].X));
                double coffEnd = Math.Atan2((pointsForDrawing[2].Y - pointsForDrawing[1].Y), (pointsForDrawing[2].X - pointsForDrawing[1].X));

                // Atan2 gives angles in -π to π; they are shifted into 0 to 2π so they can be
                // compared.
                if (coffStart < 0)
                    coffStart = 2.0 * Math.PI + coffStart;

                if (coffEnd < 0)
                    coffEnd = 2.0 * Math.PI + coffEnd;

                // Makes sure that the end angle is bigger than the start angle
                if (coffEnd < coffStart)
                    coffEnd = 2.0 * Math.PI + coffEnd;

                direction = SweepDirection.Counterclockwise;

                double delta_angle = coffEnd - coffStart;
                double new_angle = 0.0;

                // If the counterclockwise sweep from start to end is over π, the arc turns
                // clockwise over the smaller angle, and the label's direction is flipped by π to
                // land within it.
                if ((delta_angle <= 0.0) || (delta_angle > Math.PI))
                {
                    direction = SweepDirection.Clockwise;
                    new_angle = (coffEnd + coffStart) * 0.5 - Math.PI;
                }
                else
                {
                    new_angle = (coffEnd + coffStart) * 0.5;
                }

                // The label sits on the arc at the middle of its sweep.
                textPoint.X = pointsForDrawing[1].X + dim * Math.Cos(new_angle);
                textPoint.Y = pointsForDrawing[1].Y + dim * Math.Sin(new_angle);
            }

            return direction;
        }

        /// <summary>
        /// Returns any intersection contexts that cross a region of interest.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="insideOnly">if set to <c>true</c> if only checking intersections within the rectangle.</param>
        /// <returns>Returns any intersection contexts that cross a region of interest.</returns>
        public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
        {
            IList<LORRAVIA2DPoint> vertices = null;
            if (_polyline.PointsForDrawing.Count > 2)
            {
                LORRAVIA2DPoint offEnd = null;
                LORRAVIA2DPoint offStart = null;
                LORRAVIA2DPoint textPoint = null;

                GetArcPoints(ref offStart, ref offEnd, ref textPoint, _polyline.PointsForDrawing);

                //  These are the vertices of the shape that needs to be checked
                vertices = new List<LORRAVIA2DPoint>();
                // The order traces the three points, then runs back along offset end, text point,
                // offset start as one open path; Points and PointsForDrawing are expected to
                // agree.
                vertices.Add(_polyline.Points[0]);
                vertices.Add(_polyline.Points[1]);
                vertices.Add(_polyline.Points[2]);
                if (offEnd != null && offStart != null && textPoint != null)
                {
                    vertices.Add(offEnd);
                    vertices.Add(textPoint);
                    vertices.Add(offStart);
                }
            }
            else
            {
                vertices = _polyline.PointsForDrawing;
            }

            // This shape should not be closed
            return LORRAVIA2DPolylineEntity.Crosses(vertices, vertices, rect, insideOnly, this);
        }

        /// <summary>
        /// Draws the entity.
        /// </summary>
        /// <param name="context">The graphics drawing context.</param>
        /// <param name="transform">The view transformation.</param>
        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            IList<LORRAVIA2DPoint> pointsForDrawing = _polyline.PointsForDrawing;

            if (pointsForDrawing.Count > 2)
            {
                if (drawObjectLines)
                {
                    DrawLine(context, transform);
                }

                LORRAVIA2DPoint firstPoint = pointsForDrawing[0];
                LORRAVIA2DPoint secondPoint = pointsForDrawing[1];
                LORRAVIA2DPoint thirdPoint = pointsForDrawing[2];

                Point p2 = secondPoint.GetDevicePoint(transform);

                Pen secondaryPen = IsSelected ? _viewContext.GetHighlightPenForEntity(this) : GetSecondaryPen();

                bool isClockwise = BCGeometry.IsClockwise(firstPoint, secondPoint, thirdPoint);

                // Swapping the argument order when the points turn clockwise flips the normals, so
                // the arrows point along the arc.
                LORRAVIA2DVector normal_vec_1 = isClockwise ? get_normal_vector(secondPoint, firstPoint) : get_normal_vector(firstPoint, secondPoint);
                LORRAVIA2DVector normal_vec_2 = isClockwise ? get_normal_vector(thirdPoint, secondPoint) : get_normal_vector(secondPoint, thirdPoint);

                LORRAVIA2DPoint offStart = null;
                LORRAVIA2DPoint offEnd = null;
                LORRAVIA2DPoint offpt = null;

                SweepDirection swDirection = GetArcPoints(ref offStart, ref offEnd, ref offpt, pointsForDrawing);

                Point pOffStart = offStart.GetDevicePoint(transform);
                Point pOffEnd = offEnd.GetDevicePoint(transform);
                Point pt = transform.to_device_point(offpt);

                if (drawDimensionLines)
                {
                    // The radius is measured in device units from the vertex to the label point,
                    // which lies on the arc.
                    double radius = pt.DistanceTo(p2);
                    PathGeometry geometry = new PathGeometry();
                    PathFigure figure = new PathFigure();
                    figure.StartPoint = pOffStart;
                    // The large-arc flag is false because the sweep direction above always picks
                    // the smaller angle.
                    ArcSegment arcSegment = new ArcSegment(pOffEnd, new Size(radius, radius), 0, false, swDirection, true);
                    figure.Segments.Add(arcSegment);
                    geometry.Figures.Add(figure);
                    context.DrawGeometry(null, secondaryPen, geometry);
                }

                if (DrawArrowAtHead)
                {
                    DrawArrowHead(context, transform, offStart, normal_vec_1, secondaryPen, arrowHead1SG);
                }
                if (DrawArrowAtTail)
                {
                    DrawArrowHead(context, transform, offEnd, normal_vec_2, secondaryPen, arrowHead2SG);
                }

                if (get_text_strings(out IList<string> strings, new List<LORRAVIA2DPoint>() { firstPoint, secondPoint, thirdPoint }) == 1)
                {
                    DrawTextWithBackground(strings[0], pt, labelBorderPen, labelTextBrush, labelBackgroundPen?.Brush, typeFace, fontSize, context, transform, 3.0);
                }
            }
            else
            {
                DrawLine(context, transform);
            }
            if (IsSelected)
            {
                DrawVertices(context, transform);
            }
        }
    }
}
