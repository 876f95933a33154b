/*
 * A stats chart dimension for sensitivity results. It adds a start index into the factor-of-safety
 * data on top of everything it inherits from the slide stats dimension.
 */
using static Slide3.SlideCharting;

namespace Slide3
{
	public class DataTypeSlideSensitivityDimension : DataTypeSlideStatsDimension
	{
		public DataTypeSlideSensitivityDimension(SlideProject proj, STATS_CHARTING_TYPE chartType, SlideAnalysisTypes analysis_type = SlideAnalysisTypes.None) : base(proj, chartType, analysis_type) { }

		public DataTypeSlideSensitivityDimension(SlideProject proj, LORRAVIA.StatsDistribution stats_data, LORRAVIA.PropertyData prop) : base(proj, stats_data, prop)
		{
		}

		public DataTypeSlideSensitivityDimension(SlideProject proj, LORRAVIA.StatsDistribution stats_data, LORRAVIA.PropertyData prop, STATS_CHARTING_TYPE chartType) : base(proj, stats_data, prop, chartType)
		{
		}

		/// <summary>
		/// The base copy constructor already copies analysis_type, chart_type and sample_data. Only
		/// fos_data_start_index is new here.
		/// </summary>
		public DataTypeSlideSensitivityDimension(DataTypeSlideSensitivityDimension other) : base(other)
		{
			this.analysis_type = other.analysis_type;
			this.chart_type = other.chart_type;
			this.sample_data = other.sample_data;
			this.fos_data_start_index = other.fos_data_start_index;
		}

		/// <summary>
		/// Defaults to 0. The constructors other than the copy constructor never set it, so callers
		/// must assign it.
		/// </summary>
		public int fos_data_start_index { get; set; }

		public int get_fos_start_index()
		{
			return fos_data_start_index;
		}
	}
}
