/*
 * Snap method choices carrying display and file labels, plus pile and bolt feature contexts.
 */
namespace LORRAVIA.ImportStructuralElementsFromCSV {
	public enum LineSegmentSnapMethodType {
		[DescriptionWithFileLabel("Intersection point", "Direction")]
		Direction,

		[DescriptionWithFileLabel("Closest point", "ClosestPoint")]
		ClosestPoint
	}

	public enum LineSegmentSnapFeatureContext {
		Pile,
		Bolt
	}
}
