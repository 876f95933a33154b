/*
 * Supplies the data contexts GarveNix charts read from: a one-dimension local context identified
 * by result group and data type, and histogram, cumulative and scatter contexts whose dimensions
 * gather samples from computed block results. Each stats context builds
 * DataTypeGarveNixStatsDimension objects that hold the context's own BlockPickerModel instance, so
 * the picker option (all blocks, visible blocks, single block) decides which blocks get_samples
 * reads. Copy constructors set DataType and then run copyProperties, which moves chart type,
 * result type, picker and stats data across. The scatter context repeats an input-variable axis to
 * line up with a result axis, and its filter check rejects negative factor-of-safety values.
 * CompletedBkOpArgs carries a success flag, log text and an object for a finished operation event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static GarveNix.Results;
using LORRAVIA;
using JointBlock_Model.Model.Results;

namespace GarveNix
{
    /// <summary>
    /// Chart context with exactly one dimension, a DataTypeDimension; Dimensions, getDimension and
    /// Label all route to it, and the chart title is always empty.
    /// </summary>
    public class GarveNixLocalEvaluationContext : IGraphableEvaluationContext
    {
        /// <summary>
        /// Optional chart setup model passed to the constructor; it stays null when the caller
        /// omits it.
        /// </summary>
        public GarveNixChartSetupModel rcm { get; set; }

        public GarveNixLocalEvaluationContext(GarveNixProject proj, GarveNixChartSetupModel rcm_ = null)
        {
            GarveNixProj = proj;
            // The dimension starts in the BLOCKS group with data type ulong.MaxValue; callers
            // change DataType.DataType or ResultsGroup to pick what is charted.
            DataType = new DataTypeDimension(proj, ResultGroup.BLOCKS, ulong.MaxValue);

            rcm = rcm_;
        }

        /// <summary>
        /// Dimension identified only by the pair (ResultsGroup, DataType); Label and getUnits
        /// resolve text through the project's unit settings.
        /// </summary>
        public class DataTypeDimension : IGraphableEvaluationContextDimension
        {
            public DataTypeDimension(Project proj, ResultGroup group, ulong dataType)
            {
                // proj must be a GarveNixProject for Label and getUnits to work, because any other
                // Project leaves GarveNixProj null and both dereference it.
                GarveNixProj = proj as GarveNixProject;
                DataType = dataType;
                ResultsGroup = group;
            }

            /// <summary>
            /// Default backing value; the constructor always overwrites it with the group argument.
            /// </summary>
            ResultGroup results_group = ResultGroup.BLOCKS;
            public GarveNixProject GarveNixProj { get; private set; }

            public ResultGroup ResultsGroup
            {
                get { return results_group; }
                set { results_group = value; }
            }

            public ulong DataType { get; set; }

            public string Label
            {
                get
                {
                    // The name comes from the shared charting helper, which is given this whole
                    // dimension so it can read both the group and the data type.
                    return GarveNixCharting.chartingDataTypeToName(
                        this, GarveNixProj.Units, true);
                }
            }

            public string getUnits( bool includeBrackets = false, LORRAVIA.Units.LabelLength labelLength = LORRAVIA.Units.LabelLength.LONG )
            {
                // Units depend on both the group and the data type, so two dimensions with the
                // same DataType in different groups can report different units.
                return Results.DataTypeUnits(ResultsGroup, DataType, GarveNixProj.Units, includeBrackets, labelLength);
            }

            /// <summary>
            /// Only another DataTypeDimension can be equal; any other
            /// IGraphableEvaluationContextDimension, or null, yields false.
            /// </summary>
            public bool Equals(IGraphableEvaluationContextDimension other)
            {
                bool areEquals = false;

                DataTypeDimension dim = other as DataTypeDimension;
                if (dim != null)
                {
                    areEquals = this.ResultsGroup == dim.ResultsGroup &&
                        this.DataType == dim.DataType;
                }

                return areEquals;
            }
            public override bool Equals(object obj)
            {
                // The exact runtime types must match, so a subclass instance is never equal to a
                // plain DataTypeDimension through this overload, even though the typed Equals
                // above would accept it.
                if (obj == null || !GetType().Equals(obj.GetType()))
                {
                    return false;
                }
                else
                {
                    DataTypeDimension dim = (DataTypeDimension)obj;
                    return Equals(dim);
                }
            }

            public static bool operator ==(DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
            {
                // Casting to object avoids recursing into this operator; Object.Equals then makes
                // two nulls equal and a single null unequal.
                if (((object)v1 == null) || ((object)v2 == null))
                    return Object.Equals(v1, v2);
                return v1.Equals(v2);
            }
            public static bool operator !=(DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
            {
                if ((object)v1 == null || (object)v2 == null)
                    return !Object.Equals(v1, v2);
                return !v1.Equals(v2);
            }

            public override int GetHashCode()
            {
                // Uses the same two fields as Equals, so equal dimensions hash alike; arithmetic
                // overflow wraps because C# is unchecked by default.
                return 17 * ResultsGroup.GetHashCode()+
                    23 * DataType.GetHashCode();
            }
        }
        public DataTypeDimension DataType { get; private set; }
        public GarveNixProject GarveNixProj { get; private set; }

        public IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            // A new one-element list is built on every read, so callers cannot change the
            // context's dimensions by editing it.
            get { return new List<IGraphableEvaluationContextDimension>(NumDimensions) { DataType }; }
        }
        public int NumDimensions
        {
            get { return 1; }
        }
        /// <summary>
        /// The index is ignored, so any value, including an out-of-range one, returns the single
        /// DataType dimension.
        /// </summary>
        public IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            return DataType;
        }

        public string Label
        {
            get
            {
                return DataType.Label;
            }
        }

        public string ChartTitle
        {
            get
            {
                return string.Empty;
            }
        }

    }

    /// <summary>
    /// Stats dimension that works in one of two modes, chosen by its constructor and recorded in
    /// chart_type: result-type mode pulls per-block samples through the block picker, and
    /// stats-distribution mode serves input_sample_data supplied from outside.
    /// </summary>
    public class DataTypeGarveNixStatsDimension : DataTypeStatsDimension
    {
        /// <summary>
        /// This constructor is used when creating a new evaluation context
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="blockListSupplier_"></param>
        /// <param name="resultType_"></param>
        /// <param name="blockPickerModel_"></param>
        public DataTypeGarveNixStatsDimension(GarveNixProject proj, IBlockListSupplier blockListSupplier_,
            Results.IResultType resultType_, BlockPickerModel blockPickerModel_) : base(proj, null, null)
        {
            // Result-type mode: the base gets null stats and property data, and the picker set
            // here later routes get_samples to the block-result branch.
            chart_type = GarveNixCharting.STATS_CHARTING_TYPE.STATS_PLOT_RESULT_TYPE;
            resultType = resultType_;
            blockPickerModel = blockPickerModel_;
            blockListSupplier = blockListSupplier_;
        }

        /// <summary>
        /// Used when calculating a block statistic from a stats distribution or property
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="stats_data"></param>
        /// <param name="prop"></param>
        public DataTypeGarveNixStatsDimension(GarveNixProject proj, StatsDistribution stats_data, PropertyData prop)
            : base(proj, stats_data, prop)
        {
            // Stats-distribution mode leaves blockPickerModel null, so get_samples returns
            // input_sample_data instead of reading blocks.
            chart_type = GarveNixCharting.STATS_CHARTING_TYPE.STATS_PLOT_STATS_DIST;            
        }

        public bool isInputVariable()
        {
            // Any chart type other than STATS_PLOT_RESULT_TYPE, including ones added later, counts
            // as an input variable.
            return chart_type != GarveNixCharting.STATS_CHARTING_TYPE.STATS_PLOT_RESULT_TYPE;
        }

        public void copyProperties(DataTypeStatsDimension other)
        {
            DataTypeGarveNixStatsDimension garveNixOther = other as DataTypeGarveNixStatsDimension;
            // The chart type, the result type and the block picker are copied only from another
            // GarveNix dimension. ID and the stats data are copied from any dimension.
            if (garveNixOther != null)
            {
                chart_type = garveNixOther.chart_type;
                resultType = garveNixOther.resultType;
                blockPickerModel = garveNixOther.blockPickerModel;
            }

            if (other.StatsData != null)
            {
                // StatsData is rebuilt as a new StatsDistribution from the other's instead of
                // being shared as the same reference.
                StatsData = new StatsDistribution(other.StatsData);
            }

            if (other.PropData != null)
            {
                // PropData is shared by reference, and a null source value leaves the current
                // PropData unchanged rather than clearing it.
                PropData = other.PropData;
            }

            // blockListSupplier is getter-only and input_sample_data is not touched, so both keep
            // their values from this dimension's own constructor.
            ID = other.ID;
        }

        /// <summary>
        /// Non-null only in result-type mode; get_samples branches on it being null.
        /// </summary>
        BlockPickerModel blockPickerModel { get; set; }

        public Results.IResultType resultType { get; set; }

        /// <summary>
        /// Set only by the result-type constructor; null in stats-distribution mode.
        /// </summary>
        public IBlockListSupplier blockListSupplier { get; }

        /// <summary>
        /// Externally supplied samples, returned unchanged by get_samples when no picker is set; it
        /// may be null.
        /// </summary>
        public GarveNixStatsSamples input_sample_data { get; set; }

        /// <summary>
        /// Overridden to be able to control input versus non-input variables, plus be able to select individual blocks instead of all stats for all blocks
        /// </summary>
        /// <returns></returns>
        public override StatsSamples get_samples()
        {
            // Result-type path: gathers samples for the picked blocks and always returns a
            // GarveNixStatsSamples, empty if nothing is found.
            if (blockPickerModel != null)
            {
                // Unitizing is requested only for the block factor of safety result type.
                bool unitize = resultType == Results.ResultType.BlockFactorOfSafety;
                GarveNixProject rocSlpProj = Proj as GarveNixProject;
                // Block IDs are looked up first in the unit-block map and then in the
                // combined-block map; either map may be null if the project or its results are
                // missing.
                Dictionary<int, BlockGenerator.BlockDefinition> idToBlockDefinitionMap =
                    rocSlpProj?.unitBlocksComputedResults.BlockModelerIDToBlockDefinition;
                Dictionary<int, BlockGenerator.BlockDefinition> combinedIDToBlockDefinitionMap =
                    rocSlpProj?.combinedBlocksComputedResults?.BlockModelerIDToBlockDefinition;

                StatsSamples stat_samples = null;
                switch (blockPickerModel.blockPickerOption)
                {
                    case BlockPickerModel.BlockPickerOption.AllVisibleBlocks:
                    case BlockPickerModel.BlockPickerOption.AllBlocks:
                        // AllBlocks reads every current block ID and AllVisibleBlocks only the
                        // visible ones; a null supplier or list breaks out and leads to the empty
                        // placeholder below.
                        IList<int> allBlockIDs = blockPickerModel.blockPickerOption == BlockPickerModel.BlockPickerOption.AllBlocks ?
                            blockListSupplier?.getAllCurrentBlockIDs() : blockListSupplier?.getAllVisibleBlockIDs();
                        if (allBlockIDs == null)
                        {
                            break;
                        }

                        stat_samples = new StatsSamples(resultType.EngineName);
                        bool added_num_samples = false;
                        foreach (int id in allBlockIDs)
                        {
                            BlockGenerator.BlockDefinition blockDef = null;
                            bool isCombinedBlock = false;

                            // When an ID is in both maps, the unit-block definition wins and the
                            // block is treated as non-combined.
                            if (idToBlockDefinitionMap?.TryGetValue(id, out blockDef) == true)
                            {
                                isCombinedBlock = false;
                            }
                            else if (combinedIDToBlockDefinitionMap?.TryGetValue(id, out blockDef) == true)
                            {
                                isCombinedBlock = true;
                            }

                            if (blockDef != null)
                            {
                                // Combined blocks read combinedBlocksComputedResults, while unit
                                // blocks read computedResults, not unitBlocksComputedResults.
                                ComputedResultsBase c_res = isCombinedBlock ? rocSlpProj?.combinedBlocksComputedResults : rocSlpProj?.computedResults;
                                if (c_res != null)
                                {
                                    ComputedBlock cb = null;
                                    if (c_res.BlockIDToComputedBlock?.TryGetValue(blockDef?.BlockID, out cb) == true && cb != null)
                                    {
                                        // Only blocks whose kinematic results exist and are not
                                        // small contribute; a null KinematicBlockResults or
                                        // IsSmall makes the comparison false and skips the block.
                                        if (cb.KinematicBlockResults?.IsSmall == false)
                                        {
                                            StatsSamples samples = c_res != null ?
                                                c_res.StatisticalBlockResults?.GetSamples(blockDef?.BlockID, resultType.EngineName) : null;
                                            if (samples?.get_num_samples() > 0)
                                            {
                                                if (!added_num_samples)
                                                {
                                                    // Capacity is set once, from the first contributing
                                                    // block: for example, 10 block IDs with 100 samples
                                                    // in the first block reserve 1000 entries, whatever
                                                    // the other blocks hold.
                                                    stat_samples.set_data_count(allBlockIDs.Count * samples.get_num_samples());
                                                    added_num_samples = true;
                                                }
                                                // Samples are appended block by block in the order
                                                // of the ID list, so a block's samples sit in one
                                                // contiguous run.
                                                stat_samples.get_all_data().AddRange(samples.get_all_data());
                                            }
                                        }
                                    }
                                }                                
                            }
                        }
                        break;
                    // Single-block mode returns that block's samples directly, without the
                    // kinematic small-block check used for the all-blocks options.
                    case BlockPickerModel.BlockPickerOption.SingleBlock:
                        BlockGenerator.BlockDefinition blck_def = null;
                        bool isCombBlock = false;

                        if (idToBlockDefinitionMap?.TryGetValue(blockPickerModel.BlockID, out blck_def) == true)
                        {
                            isCombBlock = false;
                        }
                        else if (combinedIDToBlockDefinitionMap?.TryGetValue(blockPickerModel.BlockID, out blck_def) == true)
                        {
                            isCombBlock = true;
                        }

                        if (blck_def != null)
                        {
                            ComputedResultsBase c_res = isCombBlock ? rocSlpProj?.combinedBlocksComputedResults : rocSlpProj?.computedResults;
                            stat_samples = c_res != null ?
                                c_res.StatisticalBlockResults?.GetSamples(blck_def?.BlockID, resultType.EngineName) : null;
                        }
                        break;
                    default:
                        //We return an empty samples instead of null as to create a placeholder plot control with no data.
                        stat_samples = new StatsSamples("");
                        break;
                }

                // Covers a missing block, missing results or a null ID list, so charts always
                // receive a non-null sample set.
                if (stat_samples == null)
                {
                    stat_samples = new StatsSamples("");
                }

                // The result type name is passed as both name arguments, with an empty third
                // string.
                return new GarveNixStatsSamples(stat_samples, unitize, resultType.Name, resultType.Name, "");
            }
            else
            {
                // Stats-distribution mode: returns whatever was supplied, which can be null.
                return input_sample_data;
            }
        }

        public GarveNixCharting.STATS_CHARTING_TYPE chart_type { get; set; }

        /// <summary>
        /// Result-type labels read "Name (units)", dropping the brackets when the units text is
        /// blank; stats-distribution labels read "Property : display (units)".
        /// </summary>
        public override string Label
        {
            get
            {
                switch (chart_type)
                {
                    case GarveNixCharting.STATS_CHARTING_TYPE.STATS_PLOT_RESULT_TYPE:
                        string units = LORRAVIA.Units.GetUnitString(resultType.UnitType, Proj.Units, LORRAVIA.Units.LabelLength.LONG);
                        if (string.IsNullOrWhiteSpace(units))
                        {
                            return string.Format("{0}",
                                resultType?.Name);
                        }
                        else
                        {
                            return string.Format("{0} ({1})",
                               resultType?.Name, units);
                        }
                    case GarveNixCharting.STATS_CHARTING_TYPE.STATS_PLOT_STATS_DIST:
                        if (PropData != null && StatsData != null)
                        {
                            string displayStr = StatsData.prop_name;
                            string stats_units = LORRAVIA.Units.GetUnitString(StatsData.unitType, Proj.Units, LORRAVIA.Units.LabelLength.LONG);
                            // The display text comes from a DisplayPropertyAttribute on the
                            // backing class's property named prop_name, found by reflection;
                            // without one, prop_name itself is shown.
                            PropertyInfo pi = StatsData.backing_class?.GetType().GetProperty(StatsData.prop_name);
                            DisplayPropertyAttribute dpa = pi?.GetCustomAttribute<DisplayPropertyAttribute>();
                            if (dpa != null)
                            {
                                displayStr = dpa.displayString;
                            }
                            
                            if (string.IsNullOrWhiteSpace(stats_units))
                            {
                                return string.Format("{0} : {1}",
                                    PropData.Name, displayStr);
                            }
                            else
                            {
                                return string.Format("{0} : {1} ({2})",
                                    PropData.Name, displayStr, stats_units);
                            }
                        }
                        // Either the property data or the stats data is missing, so no label can
                        // be built.
                        return "";
                    default:
                        return string.Empty;
                }
            }
            
        }
    }

    /// <summary>
    /// GarveNix chart class for histogram charts
    /// </summary>
    public class GarveNixHistogramEvaluationContext : LORRAVIA.HistogramEvaluationContext
    {
        /// <summary>
        /// The initializer runs before the constructor body, so the dimension built below holds
        /// this same picker instance; assigning a different picker later changes the title but not
        /// the dimension's picker.
        /// </summary>
        public BlockPickerModel blockPickerModel { get; set; } = new BlockPickerModel();

        private IBlockListSupplier blockListSupplier_;

        public GarveNixHistogramEvaluationContext(GarveNixProject proj, IBlockListSupplier blockListSupplier) : base(proj)
        {
            blockListSupplier_ = blockListSupplier;
            DataType = new DataTypeGarveNixStatsDimension(proj, blockListSupplier,
                GarveNixCharting.DEFAULT_CHART_TYPE, blockPickerModel);
        }

        public GarveNixHistogramEvaluationContext(GarveNixHistogramEvaluationContext other) : base(other)
        {
            // DataType is set to the other context's dimension before copyProperties runs.
            this.DataType = other.DataType;
            copyProperties(other);
        }
        
        public void copyProperties(GarveNixHistogramEvaluationContext other)
        {
            if (other != null)
            {
                (DataType as DataTypeGarveNixStatsDimension).copyProperties(other.DataType);

                if(other.BestFitDistributions != null)
                {
                    // Best-fit flags are placed in a new dictionary so toggling them here leaves
                    // the source's flags alone; the picker and supplier below are shared by
                    // reference.
                    this.BestFitDistributions = new Dictionary<StatsDistribution.StatsDistributionType, bool>(other.BestFitDistributions);
                }
                this.blockPickerModel = other.blockPickerModel;
                this.blockListSupplier_ = other.blockListSupplier_;
            }
        }

        /// <summary>
        /// Null until a copy or a caller fills it; copyProperties copies it only when the source
        /// has one.
        /// </summary>
        public Dictionary<StatsDistribution.StatsDistributionType, bool> BestFitDistributions = null;

        public override bool HasStatsBeenCalculatedNotInput()
        {
            // True for result-type data and false for stats-distribution (input) data.
            return (DataType as DataTypeGarveNixStatsDimension).chart_type != GarveNixCharting.STATS_CHARTING_TYPE.STATS_PLOT_STATS_DIST;
        }

        public override string Label
        {
            get
            {
                return string.Empty;
            }
        }

        public override string ChartTitle
        {
            get
            {
                if (blockPickerModel != null)
                {
                    // Title form: "Histogram of <data label> [<block filter label>]", with the
                    // filter label built from the picker and supplier.
                    string filter_label = GarveNixCharting.GetBlockFilterLabel(blockPickerModel, blockListSupplier_);
                    return string.Format("Histogram of {0} [{1}]", DataType.Label, filter_label);
                }
                else
                {
                    return base.ChartTitle;
                }
            }
        }
    }

    /// <summary>
    /// GarveNix chart class for cumulative charts
    /// </summary>
    public class GarveNixCumulativeEvaluationContext : LORRAVIA.CumulativeEvaluationContext
    {
        /// <summary>
        /// Like the histogram context, the dimension created in the constructor holds this same
        /// picker instance.
        /// </summary>
        public BlockPickerModel blockPickerModel { get; set; } = new BlockPickerModel();

        private IBlockListSupplier blockListSupplier_;

        public GarveNixCumulativeEvaluationContext(GarveNixProject proj, IBlockListSupplier blockListSupplier) : base(proj)
        {
            DataType = new DataTypeGarveNixStatsDimension(proj, blockListSupplier, 
                GarveNixCharting.DEFAULT_CHART_TYPE, blockPickerModel);
    
            blockListSupplier_ = blockListSupplier;
        }

        public GarveNixCumulativeEvaluationContext(GarveNixCumulativeEvaluationContext other) : base(other)
        {
            DataType = other.DataType;
            copyProperties(other);
        }

        /// <summary>
        /// Same copy as the histogram context but without best-fit distributions; picker and
        /// supplier are shared by reference.
        /// </summary>
        public void copyProperties( GarveNixCumulativeEvaluationContext other)
        {
            if (other != null)
            {
                (DataType as DataTypeGarveNixStatsDimension).copyProperties(other.DataType);

                this.blockPickerModel = other.blockPickerModel;
                this.blockListSupplier_ = other.blockListSupplier_;
            }
        }

        public override string Label
        {
            get
            {
                return string.Empty;
            }
        }

        public override string ChartTitle
        {
            get
            {
                if (blockPickerModel != null)
                {
                    // Title form: "Cumulative Plot of <data label> [<block filter label>]".
                    string filter_label = GarveNixCharting.GetBlockFilterLabel(blockPickerModel, blockListSupplier_);
                    return string.Format("Cumulative Plot of {0} [{1}]", DataType.Label, filter_label);
                }
                else
                {
                    return base.ChartTitle;
                }
            }
        }
    }

    /// <summary>
    /// GarveNix chart class for scatter plots
    /// </summary>
    public class GarveNixScatterPlotEvaluationContext : LORRAVIA.ScatterPlotEvaluationContext
    {
        /// <summary>
        /// Both axis dimensions built in the constructor hold this same picker instance, so one
        /// picker selects the blocks for X and Y.
        /// </summary>
        public BlockPickerModel blockPickerModel { get; set; } = new BlockPickerModel();

        private IBlockListSupplier blockListSupplier_;

        public GarveNixScatterPlotEvaluationContext(GarveNixProject proj, 
            IBlockListSupplier blockListSupplier) : base(proj)
        {
            DataType = new DataTypeGarveNixStatsDimension(proj, blockListSupplier, 
                GarveNixCharting.DEFAULT_CHART_TYPE, blockPickerModel);
            // The second axis starts on DEFAULT_CHART_TYPE2 so the two axes begin on different
            // result types.
            DataType2 = new DataTypeGarveNixStatsDimension(proj, blockListSupplier,
                GarveNixCharting.DEFAULT_CHART_TYPE2, blockPickerModel);

            blockListSupplier_ = blockListSupplier;
        }

        public GarveNixScatterPlotEvaluationContext(GarveNixScatterPlotEvaluationContext other) : base(other)
        {
            DataType = other.DataType;
            DataType2 = other.DataType2;
            copyProperties(other);
        }

        /// <summary>
        /// Both axes are copied separately from the matching axes of the other context.
        /// </summary>
        public void copyProperties(GarveNixScatterPlotEvaluationContext other)
        {
            if (other != null)
            {
                (DataType as DataTypeGarveNixStatsDimension).copyProperties(other.DataType);
                (DataType2 as DataTypeGarveNixStatsDimension).copyProperties(other.DataType2);

                this.blockPickerModel = other.blockPickerModel;
                this.blockListSupplier_ = other.blockListSupplier_;
            }
        }

        /// <summary>
        /// Builds an input-variable series as long as the result series by repeating the full input
        /// list a whole number of times; for example, 50 input and 520 result samples give 10
        /// repeats and 500 values, and the last 20 result samples get no partner.
        /// </summary>
        private static StatsSamples createCorrectedScatterSamples(DataTypeGarveNixStatsDimension inputVariableDataType, DataTypeGarveNixStatsDimension resultDataType)
        {
            // The repeated series keeps the input sample set's raw name.
            StatsSamples stats_samples = new StatsSamples(inputVariableDataType.get_samples().get_name_raw());
            int num_input_values = inputVariableDataType.get_samples().get_num_samples();
            int num_result_values = resultDataType.get_samples().get_num_samples();

            // If either side has no samples, an empty series is returned rather than dividing by
            // zero.
            if (num_input_values > 0 && num_result_values > 0)
            {
                int num_iterations = num_result_values / num_input_values;
                stats_samples.set_data_count(num_input_values * num_iterations);
                for (int i = 0; i < num_iterations; ++i)
                {
                    stats_samples.get_all_data().AddRange(inputVariableDataType.get_samples().get_all_data());
                }
            }

            return stats_samples;
        }

        /// <summary>
        /// Padding applies only when X is an input variable and Y is a result; two inputs or two
        /// results are returned as they are.
        /// </summary>
        public override StatsSamples GetDataTypeSamples()
        {
            if ((DataType as DataTypeGarveNixStatsDimension).isInputVariable() &&
                !(DataType2 as DataTypeGarveNixStatsDimension).isInputVariable())
            {
                return createCorrectedScatterSamples(DataType as DataTypeGarveNixStatsDimension,
                    DataType2 as DataTypeGarveNixStatsDimension);
            }
            else
            {
                return DataType.get_samples();
            }
        }

        /// <summary>
        /// Mirror of GetDataTypeSamples with the roles of the two axes swapped.
        /// </summary>
        public override StatsSamples GetDataType2Samples()
        {
            if ((DataType2 as DataTypeGarveNixStatsDimension).isInputVariable() &&
                !(DataType as DataTypeGarveNixStatsDimension).isInputVariable())
            {
                return createCorrectedScatterSamples(DataType2 as DataTypeGarveNixStatsDimension,
                    DataType as DataTypeGarveNixStatsDimension);
            }
            else
            {
                return DataType2.get_samples();
            }
        }

        public override string ChartTitle
        {
            get
            {
                if (blockPickerModel != null)
                {
                    string filter_label = GarveNixCharting.GetBlockFilterLabel(blockPickerModel, blockListSupplier_);
                    // Title form: "Scatter Plot of <X label> vs <Y label> [<block filter label>]".
                    return string.Format("Scatter Plot of {0} vs {1} [{2}]", DataType.Label, DataType2.Label, filter_label);
                }
                else
                {
                    return base.ChartTitle;
                }
            }
        }

        public override string Label
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// GarveNix custom for excluding negative factor of safety values, this is effectively a FOS filter
        /// </summary>
        /// <param name="sampleIndex"></param>
        /// <returns></returns>
        public override bool DoesSampleAtIndexPassAllFilters(int sampleIndex)
        {
            // No filter set, no filters in it, or highlighting turned off all leave the sample
            // unhighlighted.
            if (sample_filters == null)
            {
                return false;
            }

            bool bMustPassAllFilters = sample_filters.GetDataMustPassAllFilters();

            if (sample_filters.get_filters().Count == 0 ||
                bHighlightData == false)
            {
                return false;
            }

            // iterate through each filter
            foreach (SampleFilter filter in sample_filters.get_filters())
            {
                // A filter only applies to the dimension it was made for, so each filter is
                // matched against every plotted dimension.
                foreach (DataTypeStatsDimension dim in all_dimensions)
                {
                    if (dim == filter.stats_dim)
                    {
                        // The value is read from the dimension's current samples at this index, so
                        // every dimension must have at least sampleIndex + 1 samples.
                        double value = dim.get_samples().get_data(sampleIndex);

                        // All-filters mode: any matched filter that rejects the value ends the
                        // check with false.
                        if (bMustPassAllFilters)
                        {
                            // return false immediately, this sample doesn't pass all filters
                            if (!(filter.is_valid(value) && 
                                (((filter.stats_dim as DataTypeGarveNixStatsDimension).resultType != Results.ResultType.BlockFactorOfSafety ||
                                !(value < 0)))))
                            {
                                return false;
                            }

                            continue;
                        }
                        else// sample only has to pass any filters
                        {
                            // return true, as this sample passes at least one filter
                            if (filter.is_valid(value) &&
                                ((filter.stats_dim as DataTypeGarveNixStatsDimension).resultType != Results.ResultType.BlockFactorOfSafety ||
                                !(value < 0)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // When the loop finishes, all-filters mode passes (no matched filter failed, which
            // includes none matching at all) and any-filter mode fails (none passed).
            return bMustPassAllFilters;
        }
    }

    /// <summary>
    /// Event payload for a completed operation; it defaults to failure, an empty log and no result
    /// object.
    /// </summary>
    public class CompletedBkOpArgs : EventArgs
    {
        public bool success;
        public string log;
        public object obj;

        public CompletedBkOpArgs()
        {
            this.success = false;
            this.log = "";
            this.obj = null;
        }
    }
}
