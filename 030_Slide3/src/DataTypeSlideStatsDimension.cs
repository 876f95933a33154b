/*
 * Adapts the shared stats dimension to Slide results. It holds the sample set to chart, the
 * analysis method and the chart kind. The chart kind picks how Label is built, and the constructor
 * used decides whether property and distribution data are present.
 */
using LORRAVIA;
using System;
using System.Reflection;
using static Slide3.SlideCharting;

namespace Slide3
{
	public class DataTypeSlideStatsDimension : LORRAVIA.DataTypeStatsDimension
	{
		/// <summary>
		/// Passes null property and distribution data to the base. With the default chart kind,
		/// Label therefore returns an empty string.
		/// </summary>
		public DataTypeSlideStatsDimension(SlideProject proj, STATS_CHARTING_TYPE chartType, SlideAnalysisTypes analysis_type = SlideAnalysisTypes.None)
			: base(proj, null, null)
		{
			this.analysis_type = analysis_type;
			chart_type = chartType;
		}

		/// <summary>
		/// The chart kind defaults to an input distribution plot, so Label takes the
		/// property/distribution branch.
		/// </summary>
		public DataTypeSlideStatsDimension(SlideProject proj, LORRAVIA.StatsDistribution stats_data, LORRAVIA.PropertyData prop) : base(proj, stats_data, prop)
		{
			analysis_type = SlideAnalysisTypes.None;
			chart_type = STATS_CHARTING_TYPE.STATS_PLOT_STATS_DIST;
		}

		public DataTypeSlideStatsDimension(SlideProject proj, LORRAVIA.StatsDistribution stats_data, LORRAVIA.PropertyData prop, STATS_CHARTING_TYPE chartType) : base(proj, stats_data, prop)
		{
			analysis_type = SlideAnalysisTypes.None;
			chart_type = chartType;
		}

		public DataTypeSlideStatsDimension(DataTypeSlideStatsDimension other) : base(other)
		{
			analysis_type = other.analysis_type;
			chart_type = other.chart_type;
			sample_data = other.sample_data;
		}

		public SlideStatsSamples sample_data { get; set; }

		/// <summary>
		/// Returns the assigned Slide sample set, which is null until a caller sets sample_data.
		/// </summary>
		public override StatsSamples get_samples()
		{
			return sample_data;
		}

		public SlideAnalysisTypes analysis_type { get; set; }

		public STATS_CHARTING_TYPE chart_type { get; set; }

		public override string Label
		{
			get
			{
				// Only the FS and PF cases fall through to the suffix at the end. For example, FS
				// with an analysis type whose description is "X" gives "Factor of Safety - X". All
				// other cases return early.
				String retVal = "";

				switch (chart_type)
				{
					case STATS_CHARTING_TYPE.STATS_PLOT_FS:
						retVal += "Factor of Safety";
						break;
					case STATS_CHARTING_TYPE.STATS_PLOT_PF:
						retVal += "Probability of Failure";
						break;
					case STATS_CHARTING_TYPE.STATS_PLOT_STATS_COV:
						if (PropData != null)
						{
							return String.Format("{0} : {1}", PropData.Name, "Shear Strength Factor");
						}
						return "Shear Strength Factor";
					default:
						if (PropData != null && StatsData != null)
						{
							String name = StatsData.prop_name;
							String unit = LORRAVIA.Units.GetUnitString(StatsData.unitType, Proj.Units, LORRAVIA.Units.LabelLength.SHORT);
							// Uses reflection on the backing object's runtime type to find the
							// property named by prop_name. If there is no backing object, no such
							// property or no DisplayProperty attribute, the raw prop_name is
							// shown.
							PropertyInfo prop = StatsData.backing_class?.GetType().GetProperty(StatsData.prop_name);
							DisplayPropertyAttribute attrib = prop?.GetCustomAttribute<DisplayPropertyAttribute>();
							if (attrib != null)
							{
								name = attrib.displayString;
							}

							// A blank unit string drops the parenthesised unit, giving "Property :
							// Name".
							if (!String.IsNullOrWhiteSpace(unit))
							{
								return String.Format("{0} : {1} ({2})", PropData.Name, name, unit);
							}
							return String.Format("{0} : {1}", PropData.Name, name);
						}
						return "";
				}
				retVal += " - " + analysis_type.GetEnumDescription();

				return retVal;
			}
		}
	}
}
