/*
 * Builds the chart evaluation contexts for histogram, cumulative and scatter plots, and the sample
 * data behind them. Rocfall3Charting.GetStatsPlotData fills a stats dimension from the project's
 * cached results and picks the source by setup model type: endpoint charts filter by selected
 * seeders, while collector charts read every result inside a long action. For input-distribution
 * plots, GetAllStatsAsDimensions makes one dimension per distributed material property, and
 * GetAllStatsForPlots attaches stored samples to those dimensions. The remaining helpers turn a
 * numeric data type into a name, unit string or icon. Values at or above SECONDARY_DATA_TYPE_BEGIN
 * are plot-axis types defined here; lower values go to Results.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Charts;
using System.Windows;
using System.ComponentModel;

namespace Rocfall3
{
    /// <summary>
    /// The data type starts as a stats dimension bound to the setup model with no sample data, and
    /// the bin count is taken from the model.
    /// </summary>
    public class Rocfall3HistogramEvaluationContext : HistogramEvaluationContext
    {
        /// <summary>
        /// Left null unless a caller sets it.
        /// </summary>
        public Dictionary<StatsDistribution.StatsDistributionType, bool> BestFitDistributions;
        public Rocfall3HistogramEvaluationContext(Rocfall3Project proj, DistributionChartSetupModel cm) : base(proj)
        {
            DataType = new DataTypeRocfall3StatsDimension(proj, cm);
            number_of_bins = cm.numberOfBins;
            ChartSetupModel = cm;
        }

        public Rocfall3HistogramEvaluationContext(Rocfall3HistogramEvaluationContext other) : base(other)
        {
            // A new dictionary is made so the copy's flags can change without touching the source.
            // ChartSetupModel below is shared by reference.
            if (other.BestFitDistributions != null)
                BestFitDistributions = new Dictionary<StatsDistribution.StatsDistributionType, bool>(other.BestFitDistributions);
            ChartSetupModel = other.ChartSetupModel;
        }

        public ChartSetupModel ChartSetupModel { get; set; }

        /// <summary>
        /// Bin offsets apply only to calculated results, never to input distributions, and only
        /// when the base range check on the minimum and maximum also passes.
        /// </summary>
        public override bool ShouldCalcBinOffset(double minVal, double maxVal)
        {
            return HasStatsBeenCalculatedNotInput() && (DataTypeStatsDimension.IsMinMaxValInRangeForCalcBinOffset(minVal, maxVal));
        }

        public override bool HasStatsBeenCalculatedNotInput()
        {
            // Reads the context's own ChartSetupModel, which both constructors assign.
            return !this.ChartSetupModel.IsResultTypeInput();
        }
        public override string Label
        {
            get
            {
                // The label is always empty in this context.
                return "";
            }

        }
    }

    public class Rocfall3CumulativeEvaluationContext : CumulativeEvaluationContext
    {
        public Rocfall3CumulativeEvaluationContext(Rocfall3Project proj, DistributionChartSetupModel cm) : base(proj)
        {
            // Uses the base's Proj. This first data type is replaced in UpdateFromChartSetupModel,
            // so GetStatsPlotData runs twice for each new context.
            DataType = Rocfall3Charting.GetStatsPlotData(cm, Proj as Rocfall3Project);
            // Must be assigned before the next call, which reads it.
            ChartSetupModel = cm;
            UpdateFromChartSetupModel();
        }

        /// <summary>
        /// Sets nothing of its own, so ChartSetupModel is null in the copy.
        /// UpdateFromChartSetupModel would throw on the copy until a model is assigned.
        /// </summary>
        public Rocfall3CumulativeEvaluationContext(Rocfall3CumulativeEvaluationContext other) : base(other)
        {
        }

        /// <summary>
        /// Call this after changing the setup model. It re-reads the bin count and rebuilds the
        /// sample data from the current cached results. IsPercentage is true only when the
        /// frequency type is Relative.
        /// </summary>
        public void UpdateFromChartSetupModel()
        {
            number_of_bins = ChartSetupModel.numberOfBins;
            DataType = Rocfall3Charting.GetStatsPlotData(ChartSetupModel, Proj as Rocfall3Project);
            IsPercentage = ChartSetupModel.FrequencyType == HistogramEvaluationContext.eFrequencyType.Relative;
        }

        public override bool ShouldCalcBinOffset(double minVal, double maxVal)
        {
            return HasStatsBeenCalculatedNotInput() && (DataTypeStatsDimension.IsMinMaxValInRangeForCalcBinOffset(minVal, maxVal));
        }

        public override bool HasStatsBeenCalculatedNotInput()
        {
            // Unlike the histogram context, this reads the setup model through the data type. The
            // cast gives null when DataType is not a DataTypeRocfall3StatsDimension, and
            // GetStatsPlotData returns null for models that are neither endpoint nor collector
            // models; either case throws here.
            return !(DataType as DataTypeRocfall3StatsDimension).ChartSetupModel.IsResultTypeInput();
        }
        public DistributionChartSetupModel ChartSetupModel { get; set; }

        public override string Label
        {
            get
            {
                return "";
            }

        }
    }

    public class Rocfall3ScatterPlotEvaluationContext : ScatterPlotEvaluationContext
    {
        public Rocfall3ScatterPlotEvaluationContext(Rocfall3Project proj, ChartSetupModel cm) : base(proj)
        {
            // Both axes start as dimensions bound to the same setup model, and neither gets sample
            // data here.
            DataType = new DataTypeRocfall3StatsDimension(proj, cm);
            DataType2 = new DataTypeRocfall3StatsDimension(proj, cm);
            ChartSetupModel = cm;
        }

        /// <summary>
        /// Copies nothing of its own, so ChartSetupModel is null in the copy.
        /// </summary>
        public Rocfall3ScatterPlotEvaluationContext(Rocfall3ScatterPlotEvaluationContext other) : base(other)
        {
        }

        public override string Label
        {
            get
            {
                return "";
            }

        }

        #region Properties
        public ChartSetupModel ChartSetupModel { get; set; }
        #endregion
    }

    /// <summary>
    /// Contains helper methods to construct the chart plot data and to describe the 
    /// plotting data types.
    /// </summary>
    public class Rocfall3Charting
    {
        /// <summary>
        /// The naming, unit and icon helpers send anything below SECONDARY_DATA_TYPE_BEGIN (10000)
        /// to Results. PLOT_BY_DISTANCE is 10001, and each later member is one higher, up to
        /// PLOT_BY_Z_COORDINATE at 10006.
        /// </summary>
        public enum SECONDARY_DATA_TYPE
        {
            SECONDARY_DATA_TYPE_BEGIN = 10000,
            PLOT_BY_DISTANCE,
            PLOT_BY_STAGES,
            PLOT_BY_TIME,
            PLOT_BY_X_COORDINATE,
            PLOT_BY_Y_COORDINATE,
            PLOT_BY_Z_COORDINATE,
        };

        /// <summary>
        /// Returns null for any setup model that is neither an endpoint nor a collector model. The
        /// endpoint test runs first.
        /// </summary>
        public static DataTypeStatsDimension GetStatsPlotData(ChartSetupModel cm, Rocfall3Project p)
        {
            DataTypeRocfall3StatsDimension dim;
            if (cm is EndpointDistributionChartSetupModel)
            {
                // The endpoint branch runs on the calling thread. It keeps the first interpolated
                // value of the chosen type from each cached result whose seeder id is among the
                // selected seeders. RawResults holds only the first result per rock, so a rock
                // seeded several times counts once, under its first seeder. A null value throws on
                // the cast to double.
                var cdcm = cm as EndpointDistributionChartSetupModel;
                dim = new DataTypeRocfall3StatsDimension(p, cdcm)
                {
                    sample_data = new Rocfall3StatsSamples(cdcm.GetValueLabel(p.Units), "")
                };
                foreach (var result in p.CachedResults.RawResults)
                {
                    if (cdcm.SelectedSeeders.Any(seeder => seeder.UID == result.pathResult.seeder_id))
                    {
                        dim.sample_data.add_data((double) result.interpolatedData.GetType(cdcm.dataToPlot())[0]);
                    }
                }
                return dim;
            }

            if (cm is CollectorChartSetupModel)
            {
                // The collector branch reads every cached result regardless of seeder and skips
                // null values instead of throwing.
                CollectorChartSetupModel cdcm = cm as CollectorChartSetupModel;
                dim = new DataTypeRocfall3StatsDimension(p, cdcm);
                dim.sample_data = new Rocfall3StatsSamples(cdcm.GetValueLabel(p.Units), "");

                // The progress handler comes from the workspace's active project, while the
                // results are read from p.
                var p1 = Workspace.This.ActiveProject as Rocfall3Project;
                var h = p1.LongActionHandler;

                h.SetupLongAction("Retrieving results...",true,false,null);
                h.DoLongAction((object sender, DoWorkEventArgs e) =>
                {
                    var a = sender as RFCBackgroundWorker;
                    int count = 0;
                    int max_count = p.CachedResults.RawResults.Count;

                    foreach (ComputedResults result in p.CachedResults.RawResults)
                    {
                      
                        // The analysis type is set on each result's interpolated data before
                        // GetType is called, so the read uses the project's current analysis type.
                        result.interpolatedData.AnalysisType = p.ProjectSettings.AnalysisType;
                        object value = result.interpolatedData.GetType(cdcm.dataToPlot())[0];
                        
                        if (value != null)
                            dim.sample_data.add_data((double)value);

                        // Reports progress as a whole percentage. For example, the 3rd of 8
                        // results reports 300 / 8 = 37 by integer division. max_count is at least
                        // 1 whenever the loop body runs.
                        a.ReportProgress((++count) * 100 / max_count);
                    }
                }, null);
                return dim;
            }
            return null;
        }

        /// <summary>
        /// Keeps only dimensions whose property ID matches the GUID of a stored sample set, and
        /// attaches the first match. Dimensions without stored samples are dropped, so with three
        /// dimensions and stored samples for two, two are returned. project is cast with as and
        /// used directly, so a project of another type throws.
        /// </summary>
        public static List<DataTypeStatsDimension> GetAllStatsForPlots(Project project, bool include_fs)
        {
            Rocfall3Project projectPointer = project as Rocfall3Project;
            List<DataTypeStatsDimension> temp_return = new List<DataTypeStatsDimension>();
            foreach (var d in GetAllStatsAsDimensions(project))
            {
                foreach (Rocfall3StatsSamples properties in projectPointer.StatsResults.stats_data.prop_data)
                {
                    if (properties.get_prop_guid().Equals(d.PropData.ID))
                    {
                        d.sample_data = properties;
                        temp_return.Add(d);
                        break;
                    }
                }
            }
            return temp_return;
        }

        public static List<DataTypeRocfall3StatsDimension> GetAllStatsAsDimensions(Project project)
        {
            Rocfall3Project projectPointer = project as Rocfall3Project;
            List<DataTypeRocfall3StatsDimension> result = new List<DataTypeRocfall3StatsDimension>();

            // Refreshed first so the dimensions follow the project's current properties.
            projectPointer.UsedProperties.Refresh();

            // Only MaterialData properties are considered.
            foreach (var prop in projectPointer.UsedProperties.OfType<MaterialData>().ToList())
            {
                foreach (var sd in (RFCStatsPropertyGetter.GetAllStatsProperties(prop, projectPointer)))
                {
                    // Properties with no distribution are skipped. Each remaining one gets its own
                    // dimension with a new input-distribution setup model and no sample data.
                    if (sd.dist != StatsDistribution.StatsDistributionType.STATISTICS_NONE)
                    {
                        DataTypeRocfall3StatsDimension d = new DataTypeRocfall3StatsDimension(projectPointer, new InputDistributionChartSetupModel(),sd,prop);
                        result.Add(d);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Given a datatype, returns the string that corresponds to the evaluatewhat for display purposes.
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string chartingDataTypeToName(Rocfall3LocalEvaluationContext.DataTypeDimension dataType, Units units = null, bool include_units = false)
        {
            // Example: PLOT_BY_TIME (10003) becomes "Time". A value of exactly 10000, or any other
            // unlisted value, becomes an empty string.
            string final_result = null;
            string unit_string = null;
            //If the datatype is part of our predefined list of generic datatypes, we need to call the methods from 
            //rf3engine.
            if (dataType.DataType < (ulong)SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN)
                return Results.DataTypeToName(dataType.ResultsGroup, dataType.DataType, units, include_units);
            //Otherwise, we need to go find the datatype manually.
            switch ((SECONDARY_DATA_TYPE)dataType.DataType)
            {
                case SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                    final_result = "Distance";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_STAGES:
                    final_result = "Stages";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_TIME:
                    final_result = "Time";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                    final_result = "X-Coordinate";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                    final_result = "Y-Coordinate";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                    final_result = "Z-Coordinate";
                    break;
                default:
                    final_result = "";
                    break;
            }
            // Units are appended only when include_units is set and units is given, and only when
            // the unit text is non-empty. Stages therefore stays "Stages", while distance becomes
            // "Distance" followed by a space and the bracketed length unit.
            if (include_units && units != null)
            {
                unit_string = chartingDataTypeUnits(dataType, units);
                if (unit_string != "")
                    final_result = final_result + " " + unit_string;
            }
            return final_result;
        }

        /// <summary>
        /// Given a datatype, returns the string that corresponds to the unit for the plotting datatype for display purposes.
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string chartingDataTypeUnits(Rocfall3LocalEvaluationContext.DataTypeDimension dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.SHORT)
        {
            // For secondary types, distance and the three coordinates use the length unit, time
            // uses the description of the time unit, and stages has no unit. units must not be
            // null for those cases.
            string final_result = null;
            //Are we using a default dataType?
            if (dataType.DataType < (ulong)SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN)
                return Results.DataTypeUnits(dataType.ResultsGroup, dataType.DataType, units, include_brackets, label_length);
            //Or, one that we had to make our own? 
            switch ((SECONDARY_DATA_TYPE)dataType.DataType)
            {
                case SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                    final_result = units.length(label_length);
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_STAGES:
                    final_result = "";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_TIME:
                    final_result = EnumViewConverter.GetEnumDescription(units.TimeUnit);
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                case SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                case SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                    final_result = units.length(label_length);
                    break;
                default:
                    final_result = "";
                    break;
            }
            // Brackets wrap only a non-empty unit, so callers get "" rather than "[]".
            if (include_brackets && final_result != "")
            {
                var unit = final_result;
                final_result = "[" + unit + "]";
            }
            return final_result;
        }

        /// <summary>
        /// Given a datatype, returns the string that corresponds to the icon for display purposes. 
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string chartingDataTypeToIcon(Results.ResultGroup group, ulong dataType)
        {
            // Unlike the name and unit helpers, this tries the secondary switch for every value.
            // Any value that gets no icon, which includes every result data type, falls back to
            // Results.
            string final_result = null;
            switch ((SECONDARY_DATA_TYPE)dataType)
            {
                case SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                    final_result = "/ScientificComputing;component/Icons/Entities/tool_measure.ico";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_STAGES:
                    final_result = "/ScientificComputing;component/Icons/Entities/tool_table.ico";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_TIME:
                    final_result = "/ScientificComputing;component/Icons/clock.ico";
                    break;
                case SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                case SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                case SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                    final_result = "/ScientificComputing;component/Icons/axes.ico";
                    break;
                default:
                    break;
            }
            if (string.IsNullOrEmpty(final_result))
                final_result = Results.predefinedDataTypeToIcon(group,dataType);
            return final_result;
        }
        /// <summary>
        /// Appends to the destination every data type whose short unit text without brackets
        /// exactly equals unit_to_filter_by. Entries already in the destination are kept.
        /// </summary>
        public static void FilterByUnits(IEnumerable<Rocfall3LocalEvaluationContext.DataTypeDimension> allDataTypes, string unit_to_filter_by, Units units, System.Collections.Generic.IList<Rocfall3LocalEvaluationContext.DataTypeDimension> matchingDataTypes)
        {
            foreach (Rocfall3LocalEvaluationContext.DataTypeDimension d in allDataTypes)
            {
                if (d.getUnits(false, Units.LabelLength.SHORT) == unit_to_filter_by)

                    matchingDataTypes.Add(d);
            }
        }

        /// <summary>
        /// Does the same matching as the IList overload, for any ICollection destination.
        /// </summary>
        public static void FilterByUnits(IEnumerable<Rocfall3LocalEvaluationContext.DataTypeDimension> allDataTypes, string unit_to_filter_by, Units units, ICollection<Rocfall3LocalEvaluationContext.DataTypeDimension> matchingDataTypes)
        {
            foreach (Rocfall3LocalEvaluationContext.DataTypeDimension d in allDataTypes)
            {
                if (d.getUnits(false, Units.LabelLength.SHORT) == unit_to_filter_by)

                    matchingDataTypes.Add(d);
            }
        }
    }
}
