/*
 * Histogram chart context for Slide statistics. It starts on the FS chart and keeps
 * per-distribution switches for best-fit overlays.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using static Slide3.SlideCharting;

namespace Slide3
{
	public class SlideHistogramEvaluationContext : LORRAVIA.HistogramEvaluationContext
	{
		public SlideHistogramEvaluationContext(SlideProject proj) : base(proj)
		{
			DataType = new DataTypeSlideStatsDimension(proj, STATS_CHARTING_TYPE.STATS_PLOT_FS, SlideAnalysisTypes.None);
		}

		/// <summary>
		/// Copies the best-fit dictionary, so toggling a fit in the copy leaves the original
		/// unchanged. A null dictionary stays null.
		/// </summary>
		public SlideHistogramEvaluationContext(SlideHistogramEvaluationContext other) : base(other)
		{
			if (other.BestFitDistributions != null)
			{
				BestFitDistributions = new Dictionary<StatsDistribution.StatsDistributionType, bool>(other.BestFitDistributions);
			}
		}

		public override bool ShouldCalcBinOffset(double minVal, double maxVal)
		{
			return (DataType as DataTypeSlideStatsDimension).chart_type != STATS_CHARTING_TYPE.STATS_PLOT_STATS_DIST && LORRAVIA.DataTypeStatsDimension.IsMinMaxValInRangeForCalcBinOffset(minVal, maxVal);
		}

		/// <summary>
		/// False only for input distribution plots. FS, PF and COV samples count as computed
		/// results.
		/// </summary>
		public override bool HasStatsBeenCalculatedNotInput()
		{
			return (DataType as DataTypeSlideStatsDimension).chart_type != STATS_CHARTING_TYPE.STATS_PLOT_STATS_DIST;
		}

		public Dictionary<StatsDistribution.StatsDistributionType, Boolean> BestFitDistributions;

		public override string Label => "";
	}
}
