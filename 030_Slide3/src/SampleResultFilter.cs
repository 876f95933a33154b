using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A filter of slip surfaces on one of their metrics: above min, below max, or between the
    /// two.
    /// </summary>
    public class SampleResultFilter
    {
        public eSurfaceMetricType metric { get; set; }
        public SampleFilter.FilterType filter_type { get; set; }
        public double min { get; set; }
        public double max { get; set; }

        /// <summary>
        /// Greater-than filters compare with min, less-than filters with max, and a range takes
        /// both ends.
        /// </summary>
        public bool is_valid(double val)
        {
            switch (filter_type)
            {
                case SampleFilter.FilterType.FILTER_LESS_THAN:
                    return val < max;
                case SampleFilter.FilterType.FILTER_LESS_THAN_OR_EQUAL:
                    return val <= max;
                case SampleFilter.FilterType.FILTER_GREATER_THAN:
                    return val > min;
                case SampleFilter.FilterType.FILTER_GREATER_THAN_OR_EQUAL:
                    return val >= min;
                case SampleFilter.FilterType.FILTER_RANGE:
                    return val >= min && val <= max;
            }
            return true;
        }
    }
}
