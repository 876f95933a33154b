/*
 * Collects chart dimensions from a Slide project and maps chart data-type codes to names, units
 * and icons. The stats and sensitivity collectors first list every property distribution through
 * GetAllStatsAsDimensions. They then attach the matching result samples, and drop any dimension
 * with no matching samples. The code-to-text helpers send ordinary result codes to the shared
 * Results tables and handle the secondary plot-axis codes here. Every method that takes a Project
 * casts it to SlideProject and fails on any other project type.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using static Slide3.SlideLocalEvaluationContext;

namespace Slide3
{
	public class SlideCharting
	{
		/// <summary>
		/// Builds FS dimensions first, one per in-use analysis type, then property dimensions. Each
		/// is kept only if result samples exist for it.
		/// </summary>
		public static List<DataTypeStatsDimension> GetAllStatsForPlots(LORRAVIA.Project project, bool include_fs)
		{
			var proj = project as SlideProject;
			List<DataTypeStatsDimension> retVal = new List<DataTypeStatsDimension>();
			if (include_fs)
			{
				var values = proj.AnalysisSetting.GetInUseAnalysisTypes();
				foreach (SlideAnalysisTypes at in values)
				{
					DataTypeSlideStatsDimension newStat = new DataTypeSlideStatsDimension(proj,
							STATS_CHARTING_TYPE.STATS_PLOT_FS, at);
					foreach (SlideStatsSamples method in proj.StatsResults.stats_data.method_fs_data)
					{
						// Matches results to the analysis type by comparing the raw result name
						// with the enum description, ignoring case. The first match wins, and an
						// analysis type with no stored results is left out.
						if (method.get_name_raw().Equals(at.GetEnumDescription(), StringComparison.InvariantCultureIgnoreCase))
						{
							newStat.sample_data = method;
							retVal.Add(newStat);
							break;
						}
					}
				}
			}

			var stats = GetAllStatsAsDimensions(project);
			foreach (var stat in stats)
			{
				foreach (SlideStatsSamples vals in proj.StatsResults.stats_data.prop_data)
				{
					// A property sample set matches when its property GUID equals the property's
					// ID and its stats name is equivalent to the distribution's name. Only the
					// first such set is attached.
					if (vals.get_prop_guid().Equals(stat.PropData.ID))
					{
						if (BaseResultsStatsMetaData.IsStatsNameEquivalent(vals.get_name(), stat.StatsData.prop_name))
						{
							stat.sample_data = vals;
							retVal.Add(stat);
							break;
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Matches the same property dimensions against sensitivity data instead of stats data. It
		/// builds new sensitivity dimensions that copy the chart kind, so the listed dimensions are
		/// not changed. No FS entries are produced.
		/// </summary>
		public static List<DataTypeStatsDimension> GetAllSensitivityForPlots(LORRAVIA.Project project)
		{
			var proj = project as SlideProject;
			List<DataTypeStatsDimension> retVal = new List<DataTypeStatsDimension>();

			var stats = GetAllStatsAsDimensions(project);
			foreach (DataTypeSlideStatsDimension stat in stats)
			{
				foreach (SlideStatsSamples vals in proj.StatsResults.sensitivity_data.prop_data)
				{
					if (vals.get_prop_guid().Equals(stat.PropData.ID))
					{
						if (BaseResultsStatsMetaData.IsStatsNameEquivalent(vals.get_name(), stat.StatsData.prop_name))
						{
							var doublevals = new DataTypeSlideSensitivityDimension(stat.Proj as SlideProject, 
								stat.StatsData, stat.PropData, stat.chart_type);
							doublevals.sample_data = vals;
							retVal.Add(doublevals);
							break;
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Returns null rather than an empty list when the project holds no lambda/FS results.
		/// Otherwise it makes one dimension per result, in order.
		/// </summary>
		public static List<DataTypeLambdaFSDimension> GetAllLambdaFSForPlots(LORRAVIA.Project project)
		{
			var proj = project as SlideProject;

			List<LambdaFSData> lambdaVals = proj.LambdaFSResults;

			if (lambdaVals == null)
				return null;

			return lambdaVals.Select(l => l.GetDimension()).ToList();
		}


		public static List<DataTypeSlideStatsDimension> GetAllStatsAsDimensions(LORRAVIA.Project project)
		{
			var proj = project as SlideProject;

			List<DataTypeSlideStatsDimension> retVal = new List<DataTypeSlideStatsDimension>();

			// Refreshes the used-property set before reading it, so the list reflects the
			// project's current materials and bolts.
			proj.UsedProperties.Refresh();
			foreach (MaterialData prop in proj.UsedProperties.OfType<MaterialData>().ToList())
			{
				var sss = RFCStatsPropertyGetter.GetAllStatsProperties(prop, proj);
				foreach (StatsDistribution stats in sss)
				{
					// Distributions set to STATISTICS_NONE are not random inputs and are skipped.
					if (stats.dist != StatsDistribution.StatsDistributionType.STATISTICS_NONE)
					{
						var stat = new DataTypeSlideStatsDimension(proj, stats, prop);
						retVal.Add(stat);
					}
				}

				// Materials defined by coefficient of variation add one more dimension, for the
				// shear strength factor, charted with the COV kind.
				if (prop.DefineByCOV)
				{
					retVal.Add(new DataTypeSlideStatsDimension(proj, prop.ShearStrengthFactor, prop, STATS_CHARTING_TYPE.STATS_PLOT_STATS_COV));
				}
			}
			foreach (SlideBoltData prop in proj.UsedProperties.OfType<SlideBoltData>().ToList())
			{
				var sss = RFCStatsPropertyGetter.GetAllStatsProperties(prop, proj);
				foreach (StatsDistribution stats in sss)
				{
					if (stats.dist != StatsDistribution.StatsDistributionType.STATISTICS_NONE)
					{
						var stat = new DataTypeSlideStatsDimension(proj, stats, prop);
						retVal.Add(stat);
					}
				}
			}

			// The seismic load has no property object, so its dimensions carry a placeholder
			// property with a fixed name and ID.
			foreach (StatsDistribution stats in RFCStatsPropertyGetter.GetAllStatsProperties(proj.SeismicLoad, proj))
			{
				if (stats.dist != StatsDistribution.StatsDistributionType.STATISTICS_NONE)
				{
					var stat = new DataTypeSlideStatsDimension(proj, stats, new PlaceholderNameIDPropertyData("Seismic Loading", "seismic", "Seismic"));
					retVal.Add(stat);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Secondary axis codes start at 10000, so PLOT_BY_DISTANCE is 10001 and
		/// PLOT_BY_Z_COORDINATE is 10006. Codes below 10000 are treated as ordinary result data
		/// types by the helpers below.
		/// </summary>
		public enum SECONDARY_DATA_TYPE
		{
			SECONDARY_DATA_TYPE_BEGIN = 10000,
			PLOT_BY_DISTANCE,
			PLOT_BY_STAGES,
			PLOT_BY_TIME,
			PLOT_BY_X_COORDINATE,
			PLOT_BY_Y_COORDINATE,
			PLOT_BY_Z_COORDINATE
		}

		public enum STATS_CHARTING_TYPE
		{
			STATS_PLOT_FS,
			STATS_PLOT_PF,
			STATS_PLOT_STATS_DIST,
			STATS_PLOT_STATS_COV
		}

		/// <summary>
		/// Unknown secondary codes give an empty name. Units are appended only when include_units
		/// is set and units is non-null. They are bracketed, as in "Distance [length unit]", and
		/// left out when the unit text is empty.
		/// </summary>
		public static String chartingDataTypeToName(DataTypeDimension dataType, LORRAVIA.Units units = null, bool include_units = false)
		{
			String retVal = null;
			String unit = null;
			if (dataType.DataType < ((ulong)SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN))
			{
				return Results.DataTypeToName(dataType.ResultsMaterial, dataType.DataType, units, include_units);
			}

			switch (dataType.DataType)
			{
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE):
					retVal = "Distance";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_STAGES):
					retVal = "Stages";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_TIME):
					retVal = "Time";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE):
					retVal = "X-Coordinate";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE):
					retVal = "Y-Coordinate";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE):
					retVal = "Z-Coordinate";
					break;
				default:
					retVal = "";
					break;
			}

			if (include_units)
			{
				if (units != null)
				{
					unit = chartingDataTypeUnits(dataType, units, true, LORRAVIA.Units.LabelLength.SHORT);

					if (unit != "" && unit != null)
						retVal += " " + unit;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Stages have no unit. Time uses the description of the project's time unit, and distance
		/// and coordinates use the length unit. Brackets are added only around non-empty text, so
		/// unitless codes give "".
		/// </summary>
		public static String chartingDataTypeUnits(DataTypeDimension dataType, LORRAVIA.Units units, bool include_brackets = true,
			LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.SHORT)
		{
			String retVal = null;
			if (dataType.DataType < ((ulong)SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN))
			{
				return Results.DataTypeUnits(dataType.ResultsMaterial, dataType.DataType, units, include_brackets, label_length);
			}

			switch (dataType.DataType)
			{
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE):
					if (units != null)
						retVal = units.length(label_length);
					else
						retVal = "";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_STAGES):
					retVal = "";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_TIME):
					if (units != null)
						retVal = units.TimeUnit.GetEnumDescription();
					else
						retVal = "";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE):
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE):
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE):
					if (units != null)
						retVal = units.length(label_length);
					else
						retVal = "";
					break;
				default:
					retVal = "";
					break;
			}
			if (include_brackets)
			{
				if (retVal != "")
					retVal = "[" + retVal + "]";
			}
			return retVal;
		}

		/// <summary>
		/// Checks no threshold: any code that is not a known secondary axis falls through to the
		/// predefined result icons.
		/// </summary>
		public static String chartingDataTypeToIcon(Results.Material material, ulong dataType)
		{
			String retVal = null;

			switch (dataType)
			{
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE):
					retVal = "/ScientificComputing;component/Icons/Entities/tool_measure.ico";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_STAGES):
					retVal = "/ScientificComputing;component/Icons/Entities/tool_table.ico";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_TIME):
					retVal = "/ScientificComputing;component/Icons/clock.ico";
					break;
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE):
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE):
				case ((ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE):
					retVal = "/ScientificComputing;component/Icons/axes.ico";
					break;
			}

			if (String.IsNullOrEmpty(retVal))
			{
				retVal = Results.predefinedDataTypeToIcon(material, dataType);
			}
			return retVal;
		}

		/// <summary>
		/// Appends matches to the given list without clearing it. The comparison uses each
		/// dimension's short unit text without brackets and is case-sensitive. A List argument
		/// binds to this overload, because IList&lt;T&gt; is more specific than
		/// ICollection&lt;T&gt;.
		/// </summary>
		public static void FilterByUnits(IEnumerable<DataTypeDimension> allDataTypes, String unit_to_filter_by, LORRAVIA.Units units, IList<DataTypeDimension> matchingDataTypes)
		{
			foreach (DataTypeDimension dataType in allDataTypes)
			{
				if (dataType.getUnits(false, LORRAVIA.Units.LabelLength.SHORT) == unit_to_filter_by)
				{
					matchingDataTypes.Add(dataType);
				}
			}
		}

		public static void FilterByUnits(IEnumerable<DataTypeDimension> allDataTypes, String unit_to_filter_by, LORRAVIA.Units units, ICollection<DataTypeDimension> matchingDataTypes)
		{
			foreach (DataTypeDimension dataType in allDataTypes)
			{
				if (dataType.getUnits(false, LORRAVIA.Units.LabelLength.SHORT) == unit_to_filter_by)
				{
					matchingDataTypes.Add(dataType);
				}
			}
		}
	}
}
