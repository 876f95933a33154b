/*
 * Defines a water table as a polyline node with its own view and drawn entity. The view builds
 * display settings tied to the WaterTableNode type and applies themed colours. It then draws
 * through WaterTableEntity, which labels every vertex with a blue "W" on top of the usual vertex
 * marker.
 */
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    public class WaterTableNode : Polyline2DNode
    {
        //for updating
        protected WaterTableNode()
        {
        }

        public WaterTableNode(Polyline2D poly, string name, IStagedProject stagedProject)
            :base(poly, name, stagedProject)
        {
        }
    }

    public class WaterTableNodeView : Polyline2DNodeView
    {
        public WaterTableNodeView(WaterTableNode node, CAD2DViewContext context)
            :base(node, context)
        {
            // The settings are replaced before ConstructEntity runs here, so the entity built in
            // this constructor receives them. isDefaultColors is cleared after the themed colours
            // are applied.
            entDisplaySettings = new PolyDisplaySettings(typeof(WaterTableNode));
            context.DisplaySettings.set_themed_colors(entDisplaySettings);
            entDisplaySettings.isDefaultColors = false;
            ConstructEntity();
        }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new WaterTableEntity(PolylineNode.Polyline, PolylineNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }


    }

    public class WaterTableEntity : LORRAVIA2DPolylineEntity
    {
        public WaterTableEntity(Polyline2D polyline, Polyline2DNode node, CAD2DViewContext context, EntityDisplaySettings displaySettings)
            :base(polyline, node, context, displaySettings)
        {
        }

        protected override void DrawVertex(DrawingContext context, double x, double y, int vertexIndex, Pen pen, Brush brush)
        {
            base.DrawVertex(context, x, y, vertexIndex, pen, brush);

            // The label is offset by (-10, -15) from the vertex, in the same units as x and y, and
            // drawn in 12-point Arial.
            Point txtLoc = new Point(x - 10, y - 15);
            FormattedText text = new FormattedText("W",
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface("Arial"),
                    12, Brushes.Blue);
            context.DrawText(text, txtLoc);
        }
    }
}
