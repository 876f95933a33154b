/*
 * Handler signature that takes the edited polyline, its geometry node and the PolylineEditor.
 */
namespace LORRAVIA
{
	public delegate void PolylineEditorExit(Polyline2 polyline, GeometryNode geomNode, PolylineEditor editor);
}
