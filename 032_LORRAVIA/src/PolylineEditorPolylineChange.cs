/*
 * Handler signature for polyline changes, carrying a change-type string and the editor.
 */
namespace LORRAVIA
{
	public delegate void PolylineEditorPolylineChange(Polyline2 polyline,string changeType, PolylineEditor editor);
}
