using LORRAVIA;

namespace LORRAVIA
{
	/// <summary>
	/// Specify the way to draw the three stress grids using identical geometry
	/// but three interleaved of three sets of fixed colors.
	/// </summary>
	public enum StressGridVisualizationSetting
	{
        /// <summary>
        /// NONE is 0, so a value that was never set reads as NONE.
        /// </summary>
        [DescriptionWithFileLabel("None", "None")]
        NONE,
        [DescriptionWithFileLabel("Edges Only", "EdgesOnly")]
		EDGES_ONLY,
        [DescriptionWithFileLabel("Points Only", "PointsOnly")]
        POINTS_ONLY,
        [DescriptionWithFileLabel("All", "All")]
		ALL
	}
}
