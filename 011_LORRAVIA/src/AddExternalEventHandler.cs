/*
 * Supplies the external-boundary shapes to the shared polyline-drawing handler. One override gives
 * a preview node over the polyline still being drawn. The other gives the finished ExternalNode,
 * built as an Intersecting2DPolyline from the entered vertices and named "External Boundary".
 */
using LORRAVIA;
using System.Windows;

namespace LORRAVIA
{
    public class AddExternalEventHandler : DrawPolylineEventHandler
	{
		/// <summary>
		/// Given to the base constructor as its polygon flag, so drawing starts in closed mode.
		/// </summary>
		const bool isPolygon = true;

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new ExternalNode(_constructingPolyline, OperationString, stagedProject);
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool is_new_polygon;
            // The shape ends up closed if either the in-progress polyline or the entered vertices
            // say it is a polygon.
            return new ExternalNode(new Intersecting2DPolyline(GetEnteredVertices(out is_new_polygon), _constructingPolyline.IsPolygon || is_new_polygon), "External Boundary", stagedProject);
        }

        public AddExternalEventHandler(CAD2DProjectViewContext context)
			: base(context, isPolygon)
		{
		}
	}
}
