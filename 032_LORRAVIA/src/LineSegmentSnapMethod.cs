/*
 * Plain two-value enum of line-segment snap methods, without description attributes.
 */
namespace LORRAVIA {
	public enum LineSegmentSnapMethod {
		LineSegmentDirection,
		ClosestPoint
	}
}
