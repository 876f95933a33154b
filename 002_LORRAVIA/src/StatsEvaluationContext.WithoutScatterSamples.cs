using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using Dallatix;

namespace LORRAVIA
{
    /// <summary>
    /// Context for objects that are evaluated using other fields in the sample data, like statistics.
    /// </summary>
    public class StatsEvaluationContext
    {
        public StatsEvaluationContext(Project proj)
        {
            Proj = proj;
            this.all_dimensions = null;
        }

        public StatsEvaluationContext(StatsEvaluationContext other)
        {
            Proj = other.Proj;
            this.all_dimensions = other.all_dimensions;
        }

        public List<DataTypeStatsDimension> all_dimensions { get; set; }

        public virtual bool HasStatsBeenCalculatedNotInput()
        {
            return false;
        }
        public Project Proj { get; private set; }
    }

    /// <summary>
    /// A Stats filterable context which should contain highlight settings and sample filters.
    /// </summary>
    public class FilterableStatsEvaluationContext : StatsEvaluationContext
    {
        public bool bHighlightData { get; set; } // global bool for stats, whether the settings for highlighting data should be enabled.
        public bool bHighlightDataOnly { get; set; }
        public StatsSampleFilters sample_filters { get; set; }

        public FilterableStatsEvaluationContext(Project proj) : base(proj)
        {
            // Highlighting starts off with a new empty filter set.
            this.bHighlightData = this.bHighlightDataOnly = false;
            this.sample_filters = new StatsSampleFilters();
        }

        public FilterableStatsEvaluationContext(FilterableStatsEvaluationContext other) : base(other)
        {
            this.bHighlightData = other.bHighlightData;
            this.bHighlightDataOnly = other.bHighlightDataOnly;
            // Filters are deep copied so editing the copy leaves the source context untouched; the
            // dimension list is shared by reference.
            this.sample_filters = new StatsSampleFilters(other.sample_filters);
        }

        /// <summary>
        /// Check if a data sample passes all of the filters
        /// </summary>
        /// <param name="sampleIndex">The index of the sample</param>        
        /// <returns>bool, whether the sample passed or failed the filters</returns>
        public virtual bool DoesSampleAtIndexPassAllFilters(int sampleIndex)
        {
            // if the stats datatype does not supply data for the filters
            if (this.sample_filters == null)
            {
                return false;
            }

            // localize and cache this to minimize calls
            bool dataMustPassAllFilters = this.sample_filters.GetDataMustPassAllFilters();

            // localize and cache this to minimize calls
            List<SampleFilter> filters = this.sample_filters.get_filters();
            
            // With no filters or highlighting off, no sample counts as passing, even under "any"
            // mode.
            if (filters.Count == 0 || !this.bHighlightData)
            {
                return false;
            }

            // in the case of applying ALL of the filters, iterate through and return false for any that return false.
            // in the case of applying ANY of the filters, iterate through and return true for any that return true.
            foreach (SampleFilter filter in filters)
            {
                //find the belonging dimension and get the sample value to compare with.
                foreach (DataTypeStatsDimension dim in this.all_dimensions)
                {
                    // Dimensions are matched by reference identity, so a filter on a dimension
                    // absent from all_dimensions is silently ignored. all_dimensions must not be
                    // null here.
                    if ((object)dim == (object)filter.stats_dim)
                    {
                        // get the sample value.
                        double value = dim.get_samples().get_data(sampleIndex);
                        
                        //implement and versus or for the last result and return the result
                        if (dataMustPassAllFilters)
                        {
                            if (!filter.is_valid(value))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (filter.is_valid(value))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // All mode reaches here only when no filter failed, so it passes. Any mode reaches
            // here only when none passed, so it fails.
            return dataMustPassAllFilters; // if we got here, the data all passed
        }

        /// <summary>
        /// Check if the data points can be queried for highlighting.
        /// </summary>
        /// <returns>true if the highlighting can be done, otherwise false.</returns>
        public bool CanHighlightData()
        {
            // Mirrors the early exits of DoesSampleAtIndexPassAllFilters.
            return (this.bHighlightData && this.sample_filters != null && this.sample_filters.get_num_filters() > 0);
        }
    }

    /// <summary>
    /// For scatter plots, a lot of context needs to be sent for the evaluation.
    /// </summary>
    public class ScatterPlotEvaluationContext : FilterableStatsEvaluationContext, IGraphableEvaluationContext
    {
        public ScatterPlotEvaluationContext(Project proj) : base(proj)
        {
            DataType = null;
            DataType2 = null;
            this.bRegressionLine = true;
        }

        public ScatterPlotEvaluationContext(ScatterPlotEvaluationContext other) : base(other)
        {
            this.DataType = other.DataType;
            this.DataType2 = other.DataType2;
            this.bRegressionLine = other.bRegressionLine;
        }

        public DataTypeStatsDimension DataType { get; set; }

        public DataTypeStatsDimension DataType2 { get; set; }

        public bool bRegressionLine { get; set; }

        public virtual IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            // Index 0 is the x dimension and index 1 the y dimension.
            get { return new List<IGraphableEvaluationContextDimension>(this.NumDimensions) { DataType, DataType2 }; }
        }

        public virtual int NumDimensions
        {
            get { return 2; }
        }

        public virtual IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            var allDims = this.Dimensions;
            if (dimensionIndex < allDims.Count()) { return allDims.ElementAt(dimensionIndex); }
            else { return null; }
        }

        public virtual string Label { get { return ""; } }

        public virtual string ChartTitle
        {
            get
            {
                // Throws if either data type is still null, as it is after the project
                // constructor.
                return string.Format("Scatter Plot of {0} vs {1}", DataType.Label, DataType2.Label);
            }
        }
    }
    
    /// <summary>
    /// For histogram plots of probability distributions.
    /// </summary>
    public class HistogramEvaluationContext : FilterableStatsEvaluationContext, IGraphableEvaluationContext
    {
        public enum eFrequencyType
        {
            [Dallatix.DescriptionWithFileLabel("Frequency", "Frequency")]
            Frequency,
            [Dallatix.DescriptionWithFileLabel("Percentage", "Percentage")]
            Percentage,
            [Dallatix.DescriptionWithFileLabel("Relative Frequency", "RelativeFrequency")]
            Relative,
        }

        /// <summary>
        /// Data Type specifically for a frequency dimension.
        /// </summary>
        public class DataTypeFrequencyDimension : DataTypeStatsDimension
        {
            public DataTypeFrequencyDimension(DataTypeFrequencyDimension other) : base(other)
            {
                this.is_relative = other.is_relative;
                this.is_percentage = other.is_percentage;
            }

            public DataTypeFrequencyDimension(Project proj, bool is_relative, bool is_percentage) : base(proj, null, null)
            {
                this.is_relative = is_relative;
                this.is_percentage = is_percentage;
            }

            protected bool is_relative;
            protected bool is_percentage;
            public override string Label
            {
                get
                {
                    if (this.is_relative)
                    {
                        return "Relative Frequency";
                    }
                    else if (this.is_percentage)
                    {
                        return "Percentage";
                    }
                    else
                    {
                        return "Frequency";
                    }
                }
            }
        };
        
        protected DataTypeFrequencyDimension _frequencyDim;
        protected DataTypeFrequencyDimension _relativeFrequencyDim;
        protected DataTypeFrequencyDimension _percentageDim;
        
        /// <summary>
        /// Holds whether or not the distribution types are selected
        /// item1 is the normal distribution or something that can be toggled independent of the other values
        /// item2 is a dictionary that enables you to enable and disable the different types of fitted distributions of the fitter object.
        /// dictionary key is the fitted distribution type and the value is whether or not it is selected for fitting purposes.
        /// </summary>
        public Tuple<bool, System.Collections.Generic.Dictionary<StatsDistribution.StatsDistributionType, bool>> SelectedDistributionsInfo;
        
        public HistogramEvaluationContext(Project proj) : base(proj)
        {
            DataType = null;
            this._frequencyDim = new DataTypeFrequencyDimension(proj, false, false);
            this._relativeFrequencyDim = new DataTypeFrequencyDimension(proj, true, false);
            this._percentageDim = new DataTypeFrequencyDimension(proj, false, true);
            this.number_of_bins = 30;
            // Replaces the filter set the base constructor already made.
            this.sample_filters = new StatsSampleFilters();
            this.bBestFitDistribution = this.bUseBestFitDistribution = this.bInputDistribution = false;
            this.RelativeFrequency = eFrequencyType.Frequency;
        }

        public HistogramEvaluationContext(HistogramEvaluationContext other) : base(other)
        {
            this.DataType = other.DataType;
            this._frequencyDim = new DataTypeFrequencyDimension(other._frequencyDim);
            this._relativeFrequencyDim = new DataTypeFrequencyDimension(other._relativeFrequencyDim);
            this._percentageDim = new DataTypeFrequencyDimension(other._percentageDim);
            this.number_of_bins = other.number_of_bins;
            this.sample_filters = new StatsSampleFilters(other.sample_filters);
            this.bInputDistribution = other.bInputDistribution;
            this.bBestFitDistribution = other.bBestFitDistribution;
            this.bUseBestFitDistribution = other.bUseBestFitDistribution;
            this.RelativeFrequency = other.RelativeFrequency;
        }

        public DataTypeStatsDimension Frequency
        {
            get
            {
                switch (this.RelativeFrequency)
                {
                    case eFrequencyType.Frequency:
                        {
                            return this._frequencyDim;
                        }
                    case eFrequencyType.Relative:
                        {
                            return this._relativeFrequencyDim;
                        }
                    case eFrequencyType.Percentage:
                        {
                            return this._percentageDim;
                        }
                    default:
                        {
                            // Reached only for an undefined enum value cast into
                            // RelativeFrequency.
                            throw new System.InvalidOperationException();
                        }
                }             
            }
        }
        public DataTypeStatsDimension DataType { get; set; }

        [System.ComponentModel.DisplayName("Relative Frequency"), System.ComponentModel.Category("Settings")]
        public eFrequencyType RelativeFrequency { get; set; }
        public bool Percentage { get; set; }
        public bool bInputDistribution { get; set; }
        public bool bBestFitDistribution { get; set; }
        public bool bUseBestFitDistribution { get; set; }

        public int number_of_bins { get; set; }

        public virtual bool isCustomMin { get { return false; } }
        public virtual bool isCustomMax { get { return false; } }

        public virtual double customMin
        {
            get; set;
        }
        public virtual double customMax
        {
            get; set;
        }
        public virtual bool use_custom_axis_labels
        {
            get { return true; }
        }
        /// <summary>
        /// Indicates whether or not the bin offset should be adjusted to make a fitted discrete histogram pass through the bin mean values.
        /// </summary>
        public virtual bool ShouldCalcBinOffset(double minVal, double maxVal)
        {
            return false;
        }        

        public virtual IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            // Frequency comes first, so index 0 is the count axis and index 1 the data axis.
            get { return new List<IGraphableEvaluationContextDimension>(this.NumDimensions) { Frequency, DataType }; }
        }

        /// <summary>
        /// The number of dimensions for this context
        /// </summary>
        public virtual int NumDimensions
        {
            get { return 2; }
        }

        /// <summary>
        /// Get the dimension at index <paramref name="dimensionIndex"/>
        /// </summary>
        public virtual IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            var allDims = this.Dimensions;
            if (dimensionIndex < allDims.Count()) { return allDims.ElementAt(dimensionIndex); }
            else { return null; }
        }

        public virtual string Label { get { return ""; } }

        public virtual string ChartTitle
        {
            get { return string.Format("Histogram of {0}", DataType.Label); }
        }
    }

    /// <summary>
    /// For cumulative plots of probability distributions.
    /// </summary>
    public class CumulativeEvaluationContext : StatsEvaluationContext, IGraphableEvaluationContext
    {
        /// <summary>
        /// Data Type specifically for a frequency dimension.
        /// </summary>
        public class DataTypeFrequencyDimension : DataTypeStatsDimension
        {
            public DataTypeFrequencyDimension(Project proj, bool is_relative) : base(proj, null, null)
            {
                this.is_relative = is_relative;
            }

            protected bool is_relative;
            public override string Label
            {
                get
                {
                    if (this.is_relative)
                    {
                        return "Relative Frequency";
                    }
                    return "Frequency";
                }
            }
        };
        
        protected DataTypeStatsDimension _cumulativeProbDim;

        public CumulativeEvaluationContext(Project proj) : base(proj)
        {
            DataType = null;
            // Plain dimension with no frequency label; the nested frequency type is not used by
            // this class.
            this._cumulativeProbDim = new DataTypeStatsDimension(proj, null, null);
            this.number_of_bins = 30;
        }

        /// <summary>
        /// IsPercentage is not copied, so a copy always starts as false.
        /// </summary>
        public CumulativeEvaluationContext(CumulativeEvaluationContext other) : base(other)
        {
            this.DataType = other.DataType;
            this._cumulativeProbDim = new DataTypeStatsDimension(other._cumulativeProbDim);
            this.number_of_bins = other.number_of_bins;
        }

        /// <summary>
        /// Indicates whether or not the bin offset should be adjusted to make a fitted discrete histogram pass through the bin mean values.
        /// </summary>
        public virtual bool ShouldCalcBinOffset(double minVal, double maxVal)
        {
            return false;
        }

        public DataTypeStatsDimension CumulativeProbability
        {
            get
            {
                return this._cumulativeProbDim;
            }
        }
        public DataTypeStatsDimension DataType { get; set; }
        public int number_of_bins { get; set; }
        public bool IsPercentage { get; set; }

        public virtual IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            get { return new List<IGraphableEvaluationContextDimension>(this.NumDimensions) { CumulativeProbability, DataType }; }
        }

        /// <summary>
        /// The number of dimensions for this context
        /// </summary>
        public virtual int NumDimensions
        {
            get { return 2; }
        }

        /// <summary>
        /// Get the dimension at index <paramref name="dimensionIndex"/>
        /// </summary>
        public virtual IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            var allDims = this.Dimensions;
            if (dimensionIndex < allDims.Count()) { return allDims.ElementAt(dimensionIndex); }
            else { return null; }
        }

        public virtual string Label { get { return ""; } }

        public virtual string ChartTitle
        {
            get { return string.Format("Cumulative Plot of {0}", DataType.Label); }
        }
    }
}
