/*
 * Cumulative-distribution chart context for Slide statistics. It starts on the FS chart of no
 * particular analysis type.
 */
using LORRAVIA;
using static Slide3.SlideCharting;

namespace Slide3
{
	public class SlideCumulativeEvaluationContext : LORRAVIA.CumulativeEvaluationContext
	{
		public SlideCumulativeEvaluationContext(SlideProject proj) : base(proj)
		{
			DataType = new DataTypeSlideStatsDimension(proj, STATS_CHARTING_TYPE.STATS_PLOT_FS, SlideAnalysisTypes.None);
		}

		public SlideCumulativeEvaluationContext(SlideCumulativeEvaluationContext other) : base(other) { }

		/// <summary>
		/// Input distribution plots never get a bin offset. Other kinds use the shared range check.
		/// DataType must be a Slide stats dimension, or the cast yields null and this throws.
		/// </summary>
		public override bool ShouldCalcBinOffset(double minVal, double maxVal)
		{
			return (DataType as DataTypeSlideStatsDimension).chart_type != STATS_CHARTING_TYPE.STATS_PLOT_STATS_DIST && LORRAVIA.DataTypeStatsDimension.IsMinMaxValInRangeForCalcBinOffset(minVal, maxVal);
		}

		public override string Label => "";
	}
}
