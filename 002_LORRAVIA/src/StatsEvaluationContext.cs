/*
 * Settings objects that each describe one statistics chart request. The base class holds the
 * project and the list of all dimensions. A filterable layer decides which samples pass the sample
 * filters for highlighting. Scatter, histogram and cumulative contexts expose their two axes
 * through IGraphableEvaluationContext. Copy constructors chain to their base: filter objects and
 * the frequency and cumulative dimensions are rebuilt as new objects, while DataType and
 * all_dimensions references are shared with the source. Dimensions builds a new two-item list on
 * each access, and getDimension indexes into it.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
    public class StatsEvaluationContext
    {
        public StatsEvaluationContext(Project proj)
        {
            Proj = proj;
            all_dimensions = null;
        }
        public StatsEvaluationContext(StatsEvaluationContext other)
        {
            Proj = other.Proj;
            // Shares the same list object, so later edits to the list are seen by both contexts.
            all_dimensions = other.all_dimensions;
        }

        /// <summary>
        /// Must be non-null whenever DoesSampleAtIndexPassAllFilters gets past its early returns,
        /// because it is enumerated there.
        /// </summary>
        public List<DataTypeStatsDimension> all_dimensions { get; set; }

        public virtual bool HasStatsBeenCalculatedNotInput()
        {
            return false;
        }

        public Project Proj { get; private set; }
    }

    public class FilterableStatsEvaluationContext : StatsEvaluationContext
    {
        public FilterableStatsEvaluationContext(Project proj) : base(proj)
        {
            bHighlightData = bHighlightDataOnly = false;
            sample_filters = new StatsSampleFilters();
        }
        public FilterableStatsEvaluationContext(FilterableStatsEvaluationContext other) : base(other)
        {
            bHighlightData = other.bHighlightData;
            bHighlightDataOnly = other.bHighlightDataOnly;
            // Built as a new StatsSampleFilters from the other's filters rather than sharing the
            // same object.
            sample_filters = new StatsSampleFilters(other.sample_filters);
        }

        /// <summary>
        /// Returns false when there is no filter object, no filters, or highlighting is off.
        /// Otherwise, for each filter, it finds the dimension in all_dimensions that is the same
        /// object and reads that dimension's sample at sampleIndex. In all-filters mode the first
        /// failing value returns false; in any-filter mode the first passing value returns true.
        /// Filters whose dimension is not in all_dimensions are skipped. Example: two filters in
        /// all-filters mode, where the value passes the first and fails the second, gives false.
        /// </summary>
        public virtual bool DoesSampleAtIndexPassAllFilters(int sampleIndex)
        {
            if (sample_filters == null)
            {
                return false;
            }
            bool dataMustPassAllFilters = sample_filters.GetDataMustPassAllFilters();
            List<SampleFilter> filters = sample_filters.get_filters();
            if (filters.Count == 0 || !bHighlightData)
            {
                return false;
            }            
            foreach (SampleFilter filter in filters)
            {
                foreach (DataTypeStatsDimension dim in all_dimensions)
                {
                    // using reference comparison, don't want to add
                    // a dependency on all the relevant types just to use
                    // the == operator
                    if (dim == filter.stats_dim)
                    {
                        StatsSamples samples = dim.get_samples();
                        double data = samples.get_data(sampleIndex);
                        if (dataMustPassAllFilters )
                        { 
                            if (!filter.is_valid(data))                            
                            {
                                return false;
                            }
                        } else if (filter.is_valid(data))
                        {
                            return true;
                        }

                        // just let the outer function return one way or the other
                    }
                }
            }
            // Reaching this line means nothing failed in all-filters mode, giving true, or nothing
            // passed in any-filter mode, giving false. So the result equals the mode flag.
            return dataMustPassAllFilters;
        }

        /// <summary>
        /// The same gate as the early returns above, but it counts filters through get_num_filters.
        /// </summary>
        public bool CanHighlightData()
        {
            return bHighlightData && sample_filters != null && sample_filters.get_num_filters() > 0;
        }

        public bool bHighlightData { get; set; }
        public bool bHighlightDataOnly { get; set; }
        public StatsSampleFilters sample_filters { get; set; }
    }

    public class ScatterPlotEvaluationContext : FilterableStatsEvaluationContext, IGraphableEvaluationContext
    {

        public ScatterPlotEvaluationContext(Project proj) : base(proj)
        {                  
            DataType = null;
            DataType2 = null;
            bRegressionLine = true;
        }
        public ScatterPlotEvaluationContext(ScatterPlotEvaluationContext other) : base(other)
        {
            DataType = other.DataType;
            DataType2 = other.DataType2;
            bRegressionLine = other.bRegressionLine;
        }


        public DataTypeStatsDimension DataType { get; set; }

        public DataTypeStatsDimension DataType2 { get; set; }

        /// <summary>
        /// DataType must be set first; a null value throws NullReferenceException here, and the
        /// same holds for DataType2 below and for ChartTitle.
        /// </summary>
        public virtual StatsSamples GetDataTypeSamples()
        {
            return DataType.get_samples();

        }

        public virtual StatsSamples GetDataType2Samples()
        {
            return DataType2.get_samples();
        }


        public bool bRegressionLine { get; set; }

        #region IGraphableEvaluationContext Members


        /// <summary>
        /// A new list on every access, with DataType first and DataType2 second. Unset dimensions
        /// are added as null entries.
        /// </summary>
        public virtual IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            get
            {
                List<IGraphableEvaluationContextDimension> ret = new List<IGraphableEvaluationContextDimension>(NumDimensions);
                ret.Add(DataType);
                ret.Add(DataType2);
                return ret;
            }
        }
        public virtual int NumDimensions
        {
            get { return 2; }
        }
        /// <summary>
        /// Index 0 or 1 returns a dimension and 2 or more returns null. A negative index makes
        /// ElementAt throw ArgumentOutOfRangeException.
        /// </summary>
        public virtual IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            IEnumerable<IGraphableEvaluationContextDimension> dims = Dimensions;
            if (dimensionIndex < dims.Count())
            {
                return dims.ElementAt(dimensionIndex);
            }
            return null;
        
        }

        public virtual string Label
        {
            get 
            {
                return "";
            }
        }

        public virtual string ChartTitle
        {
            get { return String.Format("Scatter Plot of {0} vs {1}", DataType.Label, DataType2.Label); }
        }

        #endregion

    }

    public class HistogramEvaluationContext : FilterableStatsEvaluationContext, IGraphableEvaluationContext
    {
        /// <summary>
        /// The three frequency axes are created once; Frequency picks one of them according to
        /// RelativeFrequency.
        /// </summary>
        protected DataTypeFrequencyDimension _frequencyDim, _relativeFrequencyDim, _percentageDim;
        public System.Tuple<bool, Dictionary<StatsDistribution.StatsDistributionType, bool>> SelectedDistributionsInfo;
        public HistogramEvaluationContext(Project proj) : base(proj)
        {
            DataType = null;
            _frequencyDim = new DataTypeFrequencyDimension(proj, false, false);
            _relativeFrequencyDim = new DataTypeFrequencyDimension(proj, true, false);
            _percentageDim = new DataTypeFrequencyDimension(proj, false, true);
            number_of_bins = 30;
            sample_filters = new StatsSampleFilters(); //to avoid null refs            
            bInputDistribution = bBestFitDistribution = bUseBestFitDistribution = false;
            RelativeFrequency = eFrequencyType.Frequency;
        }
        public HistogramEvaluationContext(HistogramEvaluationContext other) : base(other)
        {
            DataType = other.DataType;
            _frequencyDim = new DataTypeFrequencyDimension(other._frequencyDim);
            _relativeFrequencyDim = new DataTypeFrequencyDimension(other._relativeFrequencyDim);            
            _percentageDim = new DataTypeFrequencyDimension(other._percentageDim);
            number_of_bins = other.number_of_bins;
            sample_filters = new StatsSampleFilters(other.sample_filters);
            bInputDistribution = other.bInputDistribution;
            bBestFitDistribution = other.bBestFitDistribution;
            bUseBestFitDistribution = other.bUseBestFitDistribution;
            RelativeFrequency = other.RelativeFrequency;
        }

        /// <summary>
        /// A value outside the three enum members, such as (eFrequencyType)5, throws
        /// InvalidOperationException.
        /// </summary>
        public DataTypeStatsDimension Frequency 
        { 
            get
            {
                switch (RelativeFrequency)
                {
                    case eFrequencyType.Frequency:
                        return _frequencyDim;
                    case eFrequencyType.Relative:
                        return _relativeFrequencyDim;
                    case eFrequencyType.Percentage:
                        return _percentageDim;
                    default:
                        throw new InvalidOperationException();
                }            
            }
        
        }

        public DataTypeStatsDimension DataType { get; set; }

        [Category("Settings")]
        [DisplayName("Relative Frequency")]
        public eFrequencyType RelativeFrequency { get; set; }
        public bool Percentage { get; set; }

        public bool bInputDistribution { get; set; }
        public bool bBestFitDistribution { get; set; }
        public bool bUseBestFitDistribution { get; set; }

        /// <summary>
        /// Defaults to 30 in the project constructor; the copy constructor takes the other's value.
        /// </summary>
        public int number_of_bins { get; set; }

        /// <summary>
        /// The base histogram never uses custom bounds; subclasses can override these flags
        /// together with customMin and customMax.
        /// </summary>
        public virtual bool isCustomMin
        {
            get { return false; }
        }
        public virtual bool isCustomMax
        {
            get { return false; }
        }
        public virtual double customMin { get; set; }
        public virtual double customMax { get; set; }

        public virtual bool use_custom_axis_labels { get { return true; } }

        public virtual bool ShouldCalcBinOffset(double minVal, double maxVal)
        {
            return false;
        }

        #region IGraphableEvaluationContext Members

        /// <summary>
        /// The frequency axis chosen by RelativeFrequency comes first, so getDimension(0) returns
        /// it and getDimension(1) returns DataType.
        /// </summary>
        public virtual IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            get
            {
                List<IGraphableEvaluationContextDimension> ret = new List<IGraphableEvaluationContextDimension>(NumDimensions);
                ret.Add(Frequency);
                ret.Add(DataType);
                return ret;
            }
        }
        public virtual int NumDimensions
        {
            get { return 2; }
        }

        public virtual IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            IEnumerable<IGraphableEvaluationContextDimension> dims = Dimensions;
            if (dimensionIndex < dims.Count())
            {
                return dims.ElementAt(dimensionIndex);
            }
            return null;
        }

        public virtual string Label
        {
            get 
            {
                return "";
            }
        }

        public virtual string ChartTitle
        {
            get { return String.Format("Histogram of {0}", DataType.Label); }
        }

        #endregion


        /// <summary>
        /// The label is decided by flag order: is_relative wins over is_percentage. The three
        /// instances above set at most one of the two flags each.
        /// </summary>
        public class DataTypeFrequencyDimension : DataTypeStatsDimension
        {
            protected bool is_relative;
            protected bool is_percentage;
            public DataTypeFrequencyDimension(DataTypeFrequencyDimension other) : base(other)
            {
                is_relative = other.is_relative;
                is_percentage = other.is_percentage;
            }

            public DataTypeFrequencyDimension(Project proj, bool is_relative, bool is_percentage) : base(proj, null, null)
            {                
                this.is_relative = is_relative;
                this.is_percentage = is_percentage;
            }
            public override string Label
            {
                get
                {
                    if (is_relative)
                    {
                        return "Relative Frequency";
                    }
                    else if (is_percentage)
                    {
                        return "Percentage";
                    }
                    else
                    {
                        return "Frequency";
                    }
                   
                }
            }
        }

        public enum eFrequencyType
        {
            [DescriptionWithFileLabel("Frequency", "Frequency")]
            Frequency = 0,
            [DescriptionWithFileLabel("Percentage", "Percentage")]
            Percentage = 1,
            [DescriptionWithFileLabel("Relative Frequency", "RelativeFrequency")]
            Relative = 2,
        }
    }

    /// <summary>
    /// Derives straight from StatsEvaluationContext, so it has no sample filters or highlighting.
    /// </summary>
    public class CumulativeEvaluationContext : StatsEvaluationContext, IGraphableEvaluationContext
    {
        protected DataTypeStatsDimension _cumulativeProbDim;
        public CumulativeEvaluationContext(Project proj) : base(proj)
        {
            DataType = null;
            // A plain DataTypeStatsDimension built with null arguments; its label comes from that
            // class itself.
            _cumulativeProbDim = new DataTypeStatsDimension(proj, null, null);
            number_of_bins = 30;
        }
        public CumulativeEvaluationContext(CumulativeEvaluationContext other) : base(other)
        {
            DataType = other.DataType;
            _cumulativeProbDim = new DataTypeStatsDimension(other._cumulativeProbDim);
            number_of_bins = other.number_of_bins;
            IsPercentage = other.IsPercentage;
        }      

        public virtual bool  ShouldCalcBinOffset(double minVal, double maxVal)
        {
            return false;
        }

        public DataTypeStatsDimension CumulativeProbability { get { return _cumulativeProbDim; } }
        public DataTypeStatsDimension DataType { get; set; }

        public int number_of_bins { get; set; }
        public bool IsPercentage { get; set; }

        #region IGraphableEvaluationContext Members

        public virtual IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            get
            {
                List<IGraphableEvaluationContextDimension> ret = new List<IGraphableEvaluationContextDimension>(NumDimensions);
                // The cumulative probability axis comes first, then DataType.
                ret.Add(CumulativeProbability);
                ret.Add(DataType);
                return ret;
            }
        }
        public virtual int NumDimensions
        {
            get { return 2; }
        }

        public virtual IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            IEnumerable<IGraphableEvaluationContextDimension> dims = Dimensions;
            if (dimensionIndex < dims.Count())
            {
                return dims.ElementAt(dimensionIndex);
            }
            return null;
        }

        public virtual string Label
        {
            get
            {
                return "";
            }
        }

        public virtual string ChartTitle
        {
            get { return String.Format("Cumulative Plot of {0}", DataType.Label); }
        }

        #endregion



        /// <summary>
        /// A separate type from the histogram's nested class of the same name; it carries only the
        /// relative flag.
        /// </summary>
        public class DataTypeFrequencyDimension : DataTypeStatsDimension
        {
            protected bool is_relative;
            public DataTypeFrequencyDimension(Project proj, bool is_relative) : base(proj, null, null)
            {
                this.is_relative = is_relative;
            }

            public override string Label
            {
                get
                {
                    return is_relative ? "Relative Frequency" : "Frequency";
                }
            }
        }
    }
}
