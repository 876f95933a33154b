/*
 * Supplies the excavation-boundary shapes to the shared polyline-drawing handler. There are two
 * factory overrides. One wraps the polyline still being drawn, under the current operation name.
 * The other builds the finished node from the entered vertices as an Intersecting2DPolyline named
 * "Excavation Boundary".
 */
using LORRAVIA;
using System.Windows;

namespace LORRAVIA
{
	public class AddExcavationBoundaryEventHandler : DrawPolylineEventHandler
	{
		/// <summary>
		/// Given to the base constructor as its polygon flag, so this tool starts out drawing a
		/// closed shape.
		/// </summary>
		const bool isPolygon = true;

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new ExcavationBoundaryNode(_constructingPolyline, OperationString, stagedProject);
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool is_new_polygon;
            // The result is closed if the polyline being drawn was already a polygon, or if
            // GetEnteredVertices reports that the entries formed one.
            return new ExcavationBoundaryNode(new Intersecting2DPolyline(GetEnteredVertices(out is_new_polygon), _constructingPolyline.IsPolygon || is_new_polygon), "Excavation Boundary", stagedProject);
        }

        public AddExcavationBoundaryEventHandler(CAD2DProjectViewContext context)
			: base(context, isPolygon)
		{
		}
	}
}
