using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// The entity of a temporary polyline (one still being entered): the line in the pen of its
    /// node type, with its vertices always shown so the entered points can be seen.
    /// </summary>
    public class TempPolylineEntity : LORRAVIA2DPolylineEntity
    {
        public TempPolylineEntity(Polyline2D polyline, CAD2DGeometryNode node, CAD2DViewContext context)
            : base(polyline, node, context, null)
        {
        }

        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            DrawLine(context, transform);
            DrawVertices(context, transform);
        }
    }
}
