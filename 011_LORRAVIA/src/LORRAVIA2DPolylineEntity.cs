using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Draws a polyline: its segments with the line pen and, while it is selected, a small square
    /// at each vertex. The pen comes from the display settings given, else from the display
    /// settings of the view for the node's type; a selected entity is drawn with the view's
    /// highlight pens.
    /// </summary>
    public class LORRAVIA2DPolylineEntity : RFC2DEntity
    {
        /// <summary>
        /// Width and height of a vertex square, in device units.
        /// </summary>
        protected const double VERTEX_SIZE = 6.0;

        protected Polyline2D _polyline;

        private Pen _drawingPen;

        /// <summary>
        /// Fill of the vertex squares; null draws them hollow. Set to the line colour with the pen.
        /// </summary>
        public Brush vertexBrush;

        public LORRAVIA2DPolylineEntity(Polyline2D polyline, CAD2DGeometryNode node, CAD2DViewContext context, EntityDisplaySettings displaySettings)
            : base(node, context)
        {
            _polyline = polyline;
            DisplaySettingsUpdated(displaySettings);
        }

        /// <summary>
        /// An entity with no node, e.g. a preview.
        /// </summary>
        public LORRAVIA2DPolylineEntity(Polyline2D polyline, CAD2DViewContext context, EntityDisplaySettings displaySettings)
            : this(polyline, null, context, displaySettings)
        {
        }

        /// <summary>
        /// The pen of the line when not highlighted.
        /// </summary>
        public Pen drawingPen
        {
            get
            {
                if (_drawingPen == null)
                {
                    Pen typePen = Node != null ? _viewContext?.DisplaySettings?.GetNodeTypeDrawingPen(Node.GetType()) : null;
                    return typePen ?? new Pen(Brushes.Black, 1.0);
                }
                return _drawingPen;
            }
        }

        public void set_drawingPen(Color color, double thickness)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            _drawingPen = new Pen(brush, thickness);
            _drawingPen.Freeze();
            vertexBrush = brush;
            EntityVisualizationChanged?.Invoke(this);
        }

        public override void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings)
        {
            if (entDisplaySettings is PolyDisplaySettings polySettings)
            {
                set_drawingPen(polySettings.lineColor, polySettings.lineThickness);
            }
        }

        public Pen GetBaseLinePen()
        {
            return drawingPen;
        }

        public Pen GetBaseVertexPen()
        {
            return drawingPen;
        }

        /// <summary>
        /// The highlight pen of the view while selected, else the base line pen.
        /// </summary>
        protected Pen GetLinePen()
        {
            return IsSelected && _viewContext != null ? _viewContext.GetHighlightPenForEntity(this) : GetBaseLinePen();
        }

        protected Pen GetVertexPen(int vertexIndex)
        {
            return IsSelected && _viewContext != null ? _viewContext.GetHighlightPenForVertex(this, vertexIndex) : GetBaseVertexPen();
        }

        protected Brush GetVertexBrush()
        {
            return vertexBrush;
        }

        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            DrawLine(context, transform);

            if (IsSelected)
                DrawVertices(context, transform);
        }

        /// <summary>
        /// Draws the segments through Points, so a polygon is drawn closed.
        /// </summary>
        protected void DrawLine(DrawingContext context, DBTransform transform)
        {
            List<LORRAVIA2DPoint> points = _polyline.Points;
            if (points.Count < 2)
                return;

            Pen pen = GetLinePen();
            var geometry = new StreamGeometry();
            using (var sgCtx = geometry.Open())
            {
                sgCtx.BeginFigure(transform.to_device_point(points[0], false), false, false);
                sgCtx.PolyLineTo(points.Skip(1).Select(p => transform.to_device_point(p, false)).ToList(), true, true);
            }
            geometry.Freeze();
            context.DrawGeometry(null, pen, geometry);
        }

        protected void DrawVertices(DrawingContext context, DBTransform transform)
        {
            DrawVertices(_polyline.PointsForDrawing, context, transform);
        }

        protected virtual void DrawVertices(IList<LORRAVIA2DPoint> vertices, DrawingContext context, DBTransform transform)
        {
            for (int i = 0; i < vertices.Count; ++i)
            {
                Point p = vertices[i].GetDevicePoint(transform);
                DrawVertex(context, p.X, p.Y, i, GetVertexPen(i), GetVertexBrush());
            }
        }

        /// <summary>
        /// A square of VERTEX_SIZE centred on the device point (x, y).
        /// </summary>
        protected virtual void DrawVertex(DrawingContext context, double x, double y, int vertexIndex, Pen pen, Brush brush)
        {
            double half = VERTEX_SIZE / 2.0;
            context.DrawRectangle(brush, pen, new Rect(x - half, y - half, VERTEX_SIZE, VERTEX_SIZE));
        }

        public override LORRAVIA2DRect Extents()
        {
            return _polyline.GetExtents();
        }

        public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
        {
            var list = new List<EntityIntersectionContext>(base.Crosses(rect, insideOnly));
            list.AddRange(Crosses(_polyline.PointsForDrawing, _polyline.Points, rect, insideOnly, this));
            return list;
        }

        /// <summary>
        /// What of a polyline the box meets: each vertex inside it, and each segment of the path
        /// it crosses (or, with insideOnly, wholly contains). The vertices index the vertices, the
        /// path points the segments; a segment starts at the path point of its index.
        /// </summary>
        public static List<EntityIntersectionContext> Crosses(IList<LORRAVIA2DPoint> vertices, IList<LORRAVIA2DPoint> pathPoints, LORRAVIA2DRect rect, bool insideOnly, RFC2DEntity entity)
        {
            var list = new List<EntityIntersectionContext>();
            var crosser = new LORRAVIACrossingBox(rect, insideOnly);

            for (int i = 0; i < vertices.Count; ++i)
            {
                if (crosser.IsPointInsideBox(vertices[i]))
                    list.Add(new VertexIntersectionContext(entity, i));
            }

            for (int i = 0; i + 1 < pathPoints.Count; ++i)
            {
                if (crosser.LineCrosses(pathPoints[i], pathPoints[i + 1]))
                    list.Add(new SegmentIntersectionContext(entity, i));
            }

            return list;
        }
    }
}
