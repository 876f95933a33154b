/*
 * Polyline definition kinds. The trailing Size member evaluates to their count, seven.
 */
namespace LORRAVIA
{
	public enum PolylineDefinitionEnum
	{
		POINT,
		POLYLINE,
		ARC,
		CURVE,
		CIRCLE,
		ELLIPSE,
		RECT,
		PolylineDefinitionEnumSize
	}
}
