/*
 * Filters lists of sample values. Each SampleFilter tests one double against a threshold or an
 * inclusive range, and StatsSampleFilters keeps an ordered list of them combined as AND (the
 * default) or OR. get_valid_data copies the values that pass into the caller's list in input
 * order. Copying a StatsSampleFilters copies each filter into a new list, and get_summary_text
 * renders the combination as text using each filter's stats dimension label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LORRAVIA
{    
    /// <summary>
    /// Tests a single value against comparator, or against comparator and comparator2 for a range;
    /// stats_dim supplies the label used in StatsSampleFilters.get_summary_text.
    /// </summary>
    public class SampleFilter
    {
        public enum FilterType
        {
            [DescriptionWithFileLabel("<", "LessThan")]
            FILTER_LESS_THAN,
            [DescriptionWithFileLabel("<=", "LessOrEqual")]
            FILTER_LESS_THAN_OR_EQUAL,
            [DescriptionWithFileLabel(">", "GreaterThan")]
            FILTER_GREATER_THAN,
            [DescriptionWithFileLabel(">=", "GreaterOrEqual")]
            FILTER_GREATER_THAN_OR_EQUAL,
            [DescriptionWithFileLabel("Range", "Range")]
            FILTER_RANGE
        }

        /// <summary>
        /// Defaults to keeping values below 1; comparator2 is set to Double.MaxValue so that
        /// switching to a range leaves its upper end open.
        /// </summary>
        public SampleFilter(DataTypeStatsDimension stats_dim)
        {
            this.filter_type = FilterType.FILTER_LESS_THAN;
            this.comparator = 1;
            this.comparator2 = Double.MaxValue;
            this.stats_dim = stats_dim;
        }

        public SampleFilter(FilterType f, double comparator, DataTypeStatsDimension stats_dim)
        {
            this.filter_type = f;
            this.comparator = comparator;
            this.comparator2 = Double.MaxValue;
            this.stats_dim = stats_dim;
        }

        public SampleFilter(SampleFilter other)
        {
            this.filter_type = other.filter_type;
            this.comparator = other.comparator;
            this.comparator2 = other.comparator2;
            this.stats_dim = other.stats_dim;

            if (other.stats_dim != null)
                stats_dim = other.stats_dim;
        }

        /// <summary>
        /// Builds an inclusive range, e.g. 2 and 5 accept 2, 3.5 and 5 but reject 5.1.
        /// </summary>
        public SampleFilter(double min_range, double max_range, DataTypeStatsDimension stats_dim)
        {
            this.filter_type = FilterType.FILTER_RANGE;
            this.comparator = min_range;
            this.comparator2 = max_range;
            this.stats_dim = stats_dim;
        }

        public bool is_valid(double val)
        {
            double d = val;
            // Any comparison with NaN is false, so NaN fails every filter type; a type outside the
            // listed ones accepts every value.
            switch (this.filter_type)
            {
                case FilterType.FILTER_LESS_THAN:
                    return d < this.comparator;

                case FilterType.FILTER_LESS_THAN_OR_EQUAL:
                    return d <= this.comparator;

                case FilterType.FILTER_GREATER_THAN:
                    return d > this.comparator;

                case FilterType.FILTER_GREATER_THAN_OR_EQUAL:
                    return d >= this.comparator;

                case FilterType.FILTER_RANGE:
                    return (d >= this.comparator) && (d <= this.comparator2);
            }
            return true;
        }

        public FilterType filter_type
        {
            get;
            set;
        }
        public double comparator
        {
            get;
            set;
        }
        public double comparator2
        {
            get;
            set;
        }
        /// <summary>
        /// comparator2 only matters for FILTER_RANGE; the other types ignore it.
        /// </summary>
        public bool IsComparator2Active
        {
            get
            {
                return (this.filter_type == FilterType.FILTER_RANGE);
            }
        }

        public DataTypeStatsDimension stats_dim
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Starts with an empty list in AND mode, where every filter must pass; OR mode lets any single
    /// filter admit a value.
    /// </summary>
    public class StatsSampleFilters
    {
        public StatsSampleFilters()
        {
            m_filters = new List<SampleFilter>();
            bDataMustPassAllFilters = true;
        }

        /// <summary>
        /// Each filter is copied through the SampleFilter copy constructor, so editing the copy's
        /// filters leaves the source's alone; if the source list is null the copy's list stays
        /// null.
        /// </summary>
        public StatsSampleFilters(StatsSampleFilters other)
        {
            if (other.m_filters != null)
            {
                this.m_filters = new List<SampleFilter>(other.m_filters.Count);
                other.m_filters.ForEach(item => this.m_filters.Add(new SampleFilter(item)));
            }

            this.bDataMustPassAllFilters = other.bDataMustPassAllFilters;
        }

        public void delete_all_filters()
        {
            this.m_filters.Clear();
        }
        public void add_filter(SampleFilter s)
        {
            this.m_filters.Add(s);
        }
        /// <summary>
        /// With no filters this returns true, so in AND mode an empty list keeps all data.
        /// </summary>
        protected bool passes_all_filters(double val)
        {

            foreach (var f in this.m_filters)
            {
                if (f.is_valid(val) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// With no filters this returns false, so in OR mode an empty list keeps no data.
        /// </summary>
        protected bool passes_any_filters(double val)
        {

            foreach (var f in this.m_filters)
            {
                if (f.is_valid(val) == true)
                    return true;
            }

            return false;
        }

        public void get_valid_data(List<double> data_in, ref List<double> data_out)
        {
            // Clearing comes first, so the old contents of data_out are lost; if data_in is the
            // same list, it is emptied before any value is tested.
            data_out.Clear();

            if (this.bDataMustPassAllFilters)
            {
                data_out.AddRange(from a in data_in where this.passes_all_filters(a) select a);

            }
            else
            {
                data_out.AddRange(from a in data_in where this.passes_any_filters(a) select a);

            }
        }

        /// <summary>
        /// Returns the live list, so callers that add or remove items change this object's filters.
        /// </summary>
        public List<SampleFilter> get_filters()
        {

            return this.m_filters;

        }

        public int get_num_filters()
        {

            // Guards against a null list, which the copy constructor leaves when its source has
            // none.
            if (m_filters != null)
            {
                return m_filters.Count;
            }
            return 0;

        }

        public void SetFiltersToAnd()
        {
            this.bDataMustPassAllFilters = true;
        }

        public void SetFiltersToOr()
        {
            this.bDataMustPassAllFilters = false;

        }

        public bool GetDataMustPassAllFilters()
        {

            return this.bDataMustPassAllFilters;

        }
        /// <summary>
        /// Joins filters with AND or OR to match the current mode; e.g. a less-than filter on label
        /// X with comparator 1 followed by a 2-to-5 range in OR mode gives the first bracket, then
        /// OR, then [2 &lt;= X &lt;= 5]. Each filter's stats_dim must be set, since its Label is
        /// read.
        /// </summary>
        public string get_summary_text()
        {
            StringBuilder retval = new StringBuilder();
            for (int i = 0; i < this.m_filters.Count; i++)
            {
                var f = this.m_filters[i];
                if (i != 0)
                {
                    retval.Append(bDataMustPassAllFilters ? " AND " : " OR ");
                }
                if (f.filter_type != SampleFilter.FilterType.FILTER_RANGE)
                {
                    retval.Append(string.Format("[{0} {1} {2}]", f.stats_dim.Label, f.filter_type.GetEnumDescription(), f.comparator));
                }
                else
                {
                    // Range Version
                    retval.Append(string.Format("[{0} <= {1} <= {2}]", f.comparator, f.stats_dim.Label, f.comparator2));
                }
            }
            return retval.ToString();
        }

        protected List<SampleFilter> m_filters;
        private bool bDataMustPassAllFilters;

    }

}
