/*
 * Supplies chart labels, unit strings, icons and statistics dimensions for plots of block results.
 * Data type codes from SECONDARY_DATA_TYPE_BEGIN (10000) upward are axis types such as distance or
 * a coordinate, and they are handled here. Lower codes are result data types and are passed to
 * Results.DataTypeUnits. GetAllStatsForPlots builds the plottable statistics list from the
 * project's computed statistical results: first one dimension per entry of
 * statsRelevantResultTypes, then the property dimensions from GetAllStatsAsDimensions that have
 * stored samples. GarveNixSampleByRunIDIdentifier tags samples with a run number so that repeated
 * sampling runs can be told apart on a graph.
 */
using JointBlock_Model.Model.Results;
using System.Collections.Generic;
using BlockKinematicEngine.Statistics;
using LORRAVIA;
using System.Linq;
using devDept.Geometry;


namespace GarveNix
{
    public class GarveNixSampleByRunIDIdentifier : IGraphableSampleIdentifier
    {
        /// <summary>
        /// Run number used as the sample's value label; only the constructor sets it.
        /// </summary>
        protected int run_index;
        /// <summary>
        /// Primarily used for tagging sample values for when only a "setting" has changed. 
        /// For example, we modify a setting (ex. # of Grid Points) and rerun sampling.
        /// We then tag this in the Stats Samples (so the graph labels properly display), and finally, show a label of the run ID.
        /// This way, we can distinguish between sample runs to examine how stdvs, means, mins, and maxes change
        /// as we modify sampling settings
        /// </summary>
        /// <param name="run_index"></param>
        public GarveNixSampleByRunIDIdentifier (int run_index)
        {
            this.run_index = run_index;
        }

        public string ValueTypeLabel
        {
            // Formats the run number as plain text, so run 3 is labelled "3".
            get => string.Format("{0}", run_index);
        }

        public GraphableDataValue DataValue { get; }

        /// <summary>
        /// No supplementary information is reported, so the two getters below return "" for any
        /// index.
        /// </summary>
        public int NumSupplementaryInfo
        {
            get => 0;
        }

        public string getSupplementaryInfoTypeLabel(int supplementaryInfoIndex)
        {
            return "";
        }

        public string getSupplementaryInfoValue(int supplementaryInfoIndex)
        {
            return "";
        }
    }

    /// <summary>
    /// Contains global functions for calculating or returning data for charting.
    /// </summary>
    public class GarveNixCharting
    {
        /// <summary>
        /// The axis codes start at 10000 so that the unit helper below can tell them from result
        /// data type codes with a single comparison against SECONDARY_DATA_TYPE_BEGIN.
        /// </summary>
        public enum SECONDARY_DATA_TYPE
        {
            SECONDARY_DATA_TYPE_BEGIN = 10000,
            PLOT_BY_DISTANCE = 10001,
            PLOT_BY_X_COORDINATE = 10002,
            PLOT_BY_Y_COORDINATE = 10003,
            PLOT_BY_Z_COORDINATE = 10004,
        }

        public enum STATS_CHARTING_TYPE
        {
            STATS_PLOT_RESULT_TYPE,
            STATS_PLOT_STATS_DIST
        }

        public static Results.IResultType DEFAULT_CHART_TYPE = Results.ResultType.BlockFactorOfSafety;
        public static Results.IResultType DEFAULT_CHART_TYPE2 = Results.ResultType.BlockWeight;

        /// <summary>
        /// GetAllStatsForPlots turns each entry into one DataTypeGarveNixStatsDimension, in this
        /// order. The list is static and mutable, so any change to it affects every later call.
        /// </summary>
        public static List<Results.IResultType> statsRelevantResultTypes = new List<Results.IResultType>()
        {
            Results.ResultType.BlockFactorOfSafety,
            Results.ResultType.BlockWeight,
            Results.ResultType.BlockRequiredSupportPressure,
            Results.ResultType.BlockFailedDepth,
        };

        /// <summary>
        /// Returns "" when blockPickerModel is null or when its option matches none of the three
        /// cases. For the current result set, the active set name is used; it falls back to the
        /// option's enum description when the supplier or its name is null. A single block gives a
        /// label such as "Block ID: 42".
        /// </summary>
        public static string GetBlockFilterLabel(BlockPickerModel blockPickerModel, IBlockListSupplier blockListSupplier)
        {
            string retVal = "";
            if (blockPickerModel != null)
            {
                switch (blockPickerModel.blockPickerOption)
                {
                    case BlockPickerModel.BlockPickerOption.CurrentResultSet:
                        retVal = blockListSupplier?.ActiveResultsSetName ?? EnumViewConverter.GetEnumDescription(BlockPickerModel.BlockPickerOption.CurrentResultSet);
                        break;
                    case BlockPickerModel.BlockPickerOption.VisibleBlocks:
                        retVal = EnumViewConverter.GetEnumDescription(BlockPickerModel.BlockPickerOption.VisibleBlocks);
                        break;
                    case BlockPickerModel.BlockPickerOption.SingleBlock:
                        retVal = string.Format("Block ID: {0}", blockPickerModel.BlockID);
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a display name for a given data type, optionally followed by its unit label
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        public static string chartingDataTypeToName(GarveNixLocalEvaluationContext.DataTypeDimension dataType, Units units = null, bool include_units = false)
        {
            string retString = null;
            string tempString = null;

            // Only the four axis codes have names. Any other code, including every result data
            // type, yields "".
            switch (dataType.DataType)
            {
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                    retString = "Distance";
                    break;
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                    retString = "X-Coordinate";
                    break;
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                    retString = "Y-Coordinate";
                    break;
                case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                    retString = "Z-Coordinate";
                    break;
                default:
                    retString = "";
                    break;
            }

            // Units are appended only when they are both requested and supplied, and they always
            // come in brackets. An empty unit label leaves the name unchanged, so X-Coordinate
            // with a length label L becomes "X-Coordinate [L]".
            if (include_units && units != null)
            {
                tempString = chartingDataTypeUnits(dataType, units, true);
                if (tempString != "")
                {
                    retString += " " + tempString;
                }
            }

            return retString;
        }

        /// <summary>
        /// Given a data type & a unit system, return a properly formatted unit label for that data type
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        public static string chartingDataTypeUnits(GarveNixLocalEvaluationContext.DataTypeDimension dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.LONG)
        {
            string retString = null;

            // Codes below 10000 go to Results.DataTypeUnits, which receives the bracket flag
            // itself. The bracketing step below applies only to axis codes.
            if (dataType.DataType < (ulong)SECONDARY_DATA_TYPE.SECONDARY_DATA_TYPE_BEGIN)
            {
                retString = Results.DataTypeUnits(dataType.ResultsGroup, dataType.DataType, units, include_brackets, label_length);
            }
            else
            {
                switch (dataType.DataType)
                {
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                        // The four axis types are all positions or distances, so they share the
                        // length label of the given unit system.
                        retString = units.length(label_length);
                        break;
                    default:
                        retString = "";
                        break;
                }

                // Brackets are added only to a non-empty label, so an unknown code stays "" rather
                // than becoming "[]".
                if (include_brackets && retString != "")
                {
                    string tempString = retString;
                    retString = "[" + tempString + "]";
                }
            }

            return retString;
        }

        /// <summary>
        /// Returns the icon path for a given data type
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string chartingDataTypeToIcon(Results.ResultGroup group, ulong dataType)
        {
            string retString = null;

                // Only the four axis codes get an icon path; any other code returns null rather
                // than "".
                switch (dataType)
                {
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_DISTANCE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_X_COORDINATE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Y_COORDINATE:
                    case (ulong)SECONDARY_DATA_TYPE.PLOT_BY_Z_COORDINATE:
                        retString = "/ScientificComputing;component/Icons/axes.ico";
                        break;
                }

            return retString;
        }


        /// <summary>
        /// Appends to matchingDataTypes each data type whose long unit label, without brackets,
        /// equals unit_to_filter_by exactly. The collection is not cleared first, so its earlier
        /// contents are kept.
        /// </summary>
        public static void FilterByUnits (IEnumerable<GarveNixLocalEvaluationContext.DataTypeDimension> allDataTypes, string unit_to_filter_by, Units units, IList<GarveNixLocalEvaluationContext.DataTypeDimension> matchingDataTypes)
        {
            foreach (var dataType in allDataTypes)
            {
                if (dataType.getUnits(false, Units.LabelLength.LONG) == unit_to_filter_by)
                {
                    matchingDataTypes.Add(dataType);
                }
            }
        }

        /// <summary>
        /// Does the same filtering for any ICollection. A List argument binds to the IList overload
        /// above, because IList&lt;T&gt; derives from ICollection&lt;T&gt; and is the more specific
        /// match.
        /// </summary>
        public static void FilterByUnits(IEnumerable<GarveNixLocalEvaluationContext.DataTypeDimension> allDataTypes, string unit_to_filter_by, Units units, ICollection<GarveNixLocalEvaluationContext.DataTypeDimension> matchingDataTypes)
        {
            foreach (var dataType in allDataTypes)
            {
                if (dataType.getUnits(false, Units.LabelLength.LONG) == unit_to_filter_by)
                {
                    matchingDataTypes.Add(dataType);
                }
            }
        }

        /// <summary>
        /// Returns a list of the supported DataTypeBlockStatsDimension values that 
        /// are applicable based on the current application state
        /// </summary>
        /// <param name="project"></param>
        /// <param name="blockListSupplier"></param>
        /// <param name="blockPickerModel"></param>
        /// <returns></returns>
        public static List<DataTypeStatsDimension> GetAllStatsForPlots(LORRAVIA.Project project, IBlockListSupplier blockListSupplier, BlockPickerModel blockPickerModel)
        {
            List<DataTypeStatsDimension> list = new List<DataTypeStatsDimension>();
            GarveNixProject localProject = project as GarveNixProject;
            var resultsObj = localProject?.computedResults;
            StatisticalResults localStatsResults = resultsObj?.StatisticalBlockResults;

            // Returns the empty list when project is not a GarveNixProject or has no computed or
            // statistical results. This check also means GetAllStatsAsDimensions below is only
            // reached with a GarveNixProject.
            if (localStatsResults == null)
            {
                return list;
            }

            // Result type dimensions come first in the list, one per entry of
            // statsRelevantResultTypes.
            foreach (var resultType in statsRelevantResultTypes)
            {
                DataTypeGarveNixStatsDimension statsDimension = new DataTypeGarveNixStatsDimension(localProject, blockListSupplier, resultType, blockPickerModel);
                list.Add(statsDimension);
            }

            var propertyList = GetAllStatsAsDimensions(project);
            foreach (var property in propertyList)
            {
                // A property dimension is kept only when its owner ID and property name are known
                // and stored samples exist for that pair; otherwise it is left out of the list.
                string ownerName = property.PropData?.ID;
                string propName = property.StatsData?.prop_name;
                if (ownerName != null && propName != null)
                {
                    var stats = localStatsResults.GetSamples(ownerName, propName);
                    if (stats != null)
                    {
                        // Wraps the stored samples and copies the property's mean, distribution,
                        // standard deviation and relative min and max onto the wrapper, so the
                        // plotted samples carry the input distribution settings.
                        property.input_sample_data = new GarveNixStatsSamples(stats, false, propName, propName, ownerName);
                        property.input_sample_data.set_all_values(property.StatsData.mean, property.StatsData.dist, property.StatsData.stdv, property.StatsData.get_relative_min(), property.StatsData.get_relative_max());
                        list.Add(property);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Needs a GarveNixProject. Any other project type ends in a null reference, because the
        /// cast gives null.
        /// </summary>
        public static List<DataTypeGarveNixStatsDimension> GetAllStatsAsDimensions(LORRAVIA.Project project)
        {
            GarveNixProject garveNixProject = project as GarveNixProject;

            List < DataTypeGarveNixStatsDimension > dataTypes = new List<DataTypeGarveNixStatsDimension>();
            // Refreshes the used properties before reading them, so the dimensions follow the
            // project's current properties. ToList then takes a snapshot to enumerate.
            garveNixProject.UsedProperties.Refresh();

            foreach (LORRAVIA.IRFCStatsProperty statsProp in garveNixProject.UsedProperties.OfType<IRFCStatsProperty>().ToList())
            {
                if(statsProp as IRFCProperty != null)
                {
                    // A property can supply several statistical distributions; any distribution
                    // set to STATISTICS_NONE is skipped.
                    foreach (StatsDistribution stats in RFCStatsPropertyGetter.GetAllStatsProperties(((IRFCProperty)statsProp), garveNixProject))
                    {
                        if (stats.dist != StatsDistribution.StatsDistributionType.STATISTICS_NONE)
                        {
                            // The cast statsProp as PropertyData passes null when the property is
                            // not a PropertyData.
                            DataTypeGarveNixStatsDimension newDim = new DataTypeGarveNixStatsDimension(garveNixProject, stats, statsProp as PropertyData);
                            dataTypes.Add(newDim);
                        }
                    }
                }
            }
            
            return dataTypes;
        }
    }
}
