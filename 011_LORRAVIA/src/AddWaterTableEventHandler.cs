/*
 * Supplies the water-table shapes to the shared polyline-drawing handler: a preview node over the
 * polyline still being drawn, and the finished WaterTableNode named "Water Table".
 */
using LORRAVIA;
using System.Windows;

namespace LORRAVIA
{
	public class AddWaterTableEventHandler : DrawPolylineEventHandler
    {
        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new WaterTableNode(_constructingPolyline, OperationString, stagedProject);
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool is_new_polygon;
            // Builds a plain LORRAVIA2DPolyline instead of the Intersecting2DPolyline used by the
            // boundary tools.
            return new WaterTableNode(new LORRAVIA2DPolyline(GetEnteredVertices(out is_new_polygon), _constructingPolyline.IsPolygon || is_new_polygon), "Water Table", stagedProject);
        }

        /// <summary>
        /// The polygon flag is passed as a literal false, so drawing starts open.
        /// </summary>
        public AddWaterTableEventHandler(CAD2DProjectViewContext context)
            : base(context, false)
        {
        }
    }
}
