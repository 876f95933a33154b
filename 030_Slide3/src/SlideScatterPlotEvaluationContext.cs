/*
 * Scatter chart context for Slide statistics. It decides whether a sample index passes the user's
 * highlight filters.
 */
using LORRAVIA;
using System.Collections.Generic;
using static Slide3.SlideCharting;

namespace Slide3
{
	public class SlideScatterPlotEvaluationContext : LORRAVIA.ScatterPlotEvaluationContext
	{
		public SlideScatterPlotEvaluationContext(SlideProject proj) : base(proj)
		{
			DataType = new DataTypeSlideStatsDimension(proj, STATS_CHARTING_TYPE.STATS_PLOT_FS);
			DataType2 = new DataTypeSlideStatsDimension(proj, STATS_CHARTING_TYPE.STATS_PLOT_FS);
		}

		public SlideScatterPlotEvaluationContext(SlideScatterPlotEvaluationContext other) : base(other) { }

		public override string Label => "";

		/// <summary>
		/// Returns false when there is no filter set, the list is empty or highlighting is off. A
		/// filter whose dimension is not in all_dimensions is ignored.
		/// </summary>
		public override bool DoesSampleAtIndexPassAllFilters(int sampleIndex)
		{
			if (sample_filters == null)
				return false;

			bool dataMustPassAllFilters = sample_filters.GetDataMustPassAllFilters();
			List<SampleFilter> filters = sample_filters.get_filters();

			if (filters.Count == 0 || !this.bHighlightData)
			{
				return false;
			}

			foreach (var filter in filters)
			{
				foreach (DataTypeStatsDimension data in all_dimensions)
				{
					if (data == filter.stats_dim)
					{
						double value = data.get_samples().get_data(sampleIndex);
						// In match-all mode, any failing filter or any negative FS value rejects
						// the sample. A negative FS value is rejected even when its filter accepts
						// it.
						if (dataMustPassAllFilters)
						{
							if (!filter.is_valid(value))
								return false;

							if ((filter.stats_dim as DataTypeSlideStatsDimension).chart_type == STATS_CHARTING_TYPE.STATS_PLOT_FS && value < 0)
							{
								return false;
							}
						}
						else
						{
							// In match-any mode, the first filter that accepts its value passes
							// the sample, unless that value is a negative FS.
							if (filter.is_valid(value))
							{
								if ((filter.stats_dim as DataTypeSlideStatsDimension).chart_type != STATS_CHARTING_TYPE.STATS_PLOT_FS || value >= 0)
								{
									return true;
								}
							}
						}
					}
				}
			}

			// Reached only when no filter decided the sample. Match-all mode then passes it, and
			// match-any mode fails it.
			return dataMustPassAllFilters;
		}
	}
}
