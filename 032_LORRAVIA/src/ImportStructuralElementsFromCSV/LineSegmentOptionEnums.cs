namespace LORRAVIA.ImportStructuralElementsFromCSV {
	/// <summary>
	/// Input layout for a segment's geometry; each value names the columns that must be present.
	/// </summary>
	public enum LineSegmentGeometryDefinitionType {
		/// <summary>
		/// Defined by start point and end point
		/// </summary>
		StartEnd,

		/// <summary>
		/// Defined by start point, trend, plunge, and length
		/// </summary>
		StartTrendPlungeLength,

		/// <summary>
		/// Defined by start point, normal vector, and length
		/// </summary>
		StartVectorLength

	}

	public enum LineSegmentOrientationType {
		/// <summary>
		/// The second attribute argument is the label used in files, separate from the display
		/// text.
		/// </summary>
		[DescriptionWithFileLabel("Trend and Plunge", "TrendPlunge")]
		TrendPlunge,

		[DescriptionWithFileLabel("Vector", "Vector")]
		Vector
	}
}
