/*
 * Supplies the material-boundary shapes to the shared polyline-drawing handler. One override gives
 * a preview node over the polyline still being drawn. The other gives the finished
 * MaterialBoundaryNode, built as an Intersecting2DPolyline from the entered vertices and named
 * "Material Boundary".
 */
using LORRAVIA;
using System.Windows;

namespace LORRAVIA
{
	public class AddMaterialBoundaryEventHandler : DrawPolylineEventHandler
	{
		/// <summary>
		/// Unlike the excavation and external tools, this starts as an open polyline.
		/// </summary>
		const bool isPolygon = false;

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new MaterialBoundaryNode(_constructingPolyline, OperationString, stagedProject);
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool is_new_polygon;
            // Even in open mode the result becomes closed if the entered vertices report a new
            // polygon.
            return new MaterialBoundaryNode(new Intersecting2DPolyline(GetEnteredVertices(out is_new_polygon), _constructingPolyline.IsPolygon || is_new_polygon), "Material Boundary", stagedProject);
        }

        public AddMaterialBoundaryEventHandler(CAD2DProjectViewContext context)
			: base(context, isPolygon)
		{
		}
	}
}
