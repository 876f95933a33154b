/*
 * Builds annotations from the first two points of a polyline. A shared base measures distance,
 * angle, normal and signed offset between points, and draws arrowheads at either end. The arrow
 * entity sets which ends get heads from its display settings. Its DrawEntity draws the line, then
 * the heads into reused geometries, then the vertices when selected. The line entity adds nothing
 * to the inherited behaviour.
 */
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class AnnotationTwoPointEntity : AnnotationPolyEntity
    {
        /// <summary>
        /// Per-instance geometry buffers for the head and tail arrowheads; DrawArrowHeads clears
        /// and refills them on each draw instead of allocating new ones.
        /// </summary>
        protected readonly StreamGeometry arrowHead1SG = new StreamGeometry();
        protected readonly StreamGeometry arrowHead2SG = new StreamGeometry();

        protected AnnotationTwoPointEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings) : base(polyline, node, context, entDisplaySettings)
        {
        }

        protected virtual double get_dimension_value(LORRAVIA2DPoint firstPoint, LORRAVIA2DPoint secondPoint)
        {
            return firstPoint.DistanceTo(secondPoint);
        }

        protected virtual double get_dimension_angle(LORRAVIA2DPoint firstPoint, LORRAVIA2DPoint secondPoint)
        {
            return BCGeometry.GetPositiveAngleBetween2Points(firstPoint, secondPoint);
        }

        protected virtual LORRAVIA2DVector get_normal_vector(LORRAVIA2DPoint firstPoint, LORRAVIA2DPoint secondPoint)
        {
            return BCGeometry.GetNormalVector(firstPoint, secondPoint);
        }

        protected virtual double get_dim_offset(LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2, LORRAVIA2DPoint pt3, LORRAVIA2DVector on_line_vector)
        {
            // Only the identical instance short-circuits to zero; two distinct points with equal
            // coordinates still go through the distance calculation.
            if (ReferenceEquals(pt1, pt2))
                return 0.0;

            // The unsigned distance from pt3 to the infinite line through pt1 and pt2 is signed by
            // the cross product of on_line_vector with pt1→pt3, so points on opposite sides of the
            // line get opposite signs.
            double offset = BCGeometry.DistToInfiniteLine2d(pt1.X, pt1.Y, pt2.X, pt2.Y, pt3.X, pt3.Y);
            LORRAVIA2DVector v = new LORRAVIA2DVector(pt3.X - pt1.X, pt3.Y - pt1.Y);
            if (on_line_vector.CrossProduct(v) < 0)
                offset *= -1;

            return offset;
        }

        protected bool DrawArrowAtHead { get; set; }
        protected bool DrawArrowAtTail { get; set; }

        /// <summary>
        /// The head arrow is built from pt2 toward pt1 into sg1 and the tail arrow from pt1 toward
        /// pt2 into sg2, both in device coordinates with the line pen and its brush; a null buffer
        /// gets a fresh geometry that is used only for this call.
        /// </summary>
        protected virtual void DrawArrowHeads(DrawingContext context, DBTransform transform, LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2, StreamGeometry sg1 = null, StreamGeometry sg2 = null)
        {
            var pen = GetLinePen();
            var brush = pen.Brush;
            if (DrawArrowAtHead)
            {
                if (sg1 == null)
                    sg1 = new StreamGeometry();
                else
                    sg1.Clear();

                context.DrawArrowHead(transform.to_device_point(pt2, false), transform.to_device_point(pt1, false), brush, pen, sg1);
            }

            if (DrawArrowAtTail)
            {
                if (sg2 == null)
                    sg2 = new StreamGeometry();
                else
                    sg2.Clear();

                context.DrawArrowHead(transform.to_device_point(pt1, false), transform.to_device_point(pt2, false), brush, pen, sg2);
            }
        }

        /// <summary>
        /// Draws a single arrowhead at pt whose direction comes from pt + vector toward pt, so the
        /// vector's direction sets the way the head points.
        /// </summary>
        protected static void DrawArrowHead(DrawingContext context, DBTransform transform, LORRAVIA2DPoint pt, LORRAVIA2DVector vector, Pen pen, StreamGeometry sg1 = null)
        {
            var brush = pen.Brush;
            if (sg1 == null)
                sg1 = new StreamGeometry();
            else
                sg1.Clear();

            context.DrawArrowHead(transform.to_device_point(pt + vector, false), transform.to_device_point(pt, false), brush, pen, sg1);
        }
    }

    // Arrow
    public class AnnotationArrowEntity : AnnotationTwoPointEntity
    {
        public AnnotationArrowEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings) : base (polyline, node, context, entDisplaySettings)
        {
            DisplaySettingsUpdated(entDisplaySettings);
        }

        public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
        {
            if (entDisplaySettings != null)
            {
                // Only AnnotationArrowDisplaySettings changes state here; this override does not
                // call the base, so the base's fill handling is not applied for arrows.
                if (entDisplaySettings is AnnotationArrowDisplaySettings arrowDisplaySettings)
                {
                    DrawArrowAtHead = arrowDisplaySettings.ArrowAtHead;
                    DrawArrowAtTail = arrowDisplaySettings.ArrowAtTail;
                    set_drawingPen(arrowDisplaySettings.lineColor, arrowDisplaySettings.lineThickness);
                }
            }
        }

        // Crosses reverts to base class

        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            var points = _polyline.PointsForDrawing;
            // A single point draws nothing; the arrowheads use only points 0 and 1 even when the
            // polyline has more.
            if (points.Count > 1)
            {
                DrawLine(context, transform);

                // draw arrow
                var pt1 = points[0];
                var pt2 = points[1];

                DrawArrowHeads(context, transform, pt1, pt2, arrowHead1SG, arrowHead2SG);
                if (IsSelected)
                {
                    DrawVertices(context, transform);
                }
            }
        }
    }

    // Line
    public class AnnotationLineEntity : AnnotationTwoPointEntity
    {
        /// <summary>
        /// Declares no members of its own, so drawing, hit-testing and settings all come from the
        /// inherited classes.
        /// </summary>
        public AnnotationLineEntity(Polyline2D polyline, AnnotationPolylineNode node, CAD2DViewContext context, EntityDisplaySettings entDisplaySettings) : base(polyline, node, context, entDisplaySettings)
        {
        }
    }
}
