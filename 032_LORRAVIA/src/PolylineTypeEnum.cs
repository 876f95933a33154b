/*
 * Drawing planes for polylines. The trailing Size member evaluates to their count, five.
 */
namespace LORRAVIA
{
	public enum PolylineTypeEnum
	{
		XY_PLANE,
		YZ_PLANE,
		XZ_PLANE,
		CUSTOM_PLANE,
		DRAW_3D,
		PolylineTypeEnumSize
	}
}
