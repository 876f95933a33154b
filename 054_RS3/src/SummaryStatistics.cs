using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Summary of one set of result values: extremes, mean, standard deviation, count and the
    /// values themselves. Empty statistics have no data, min at double.MaxValue and max at
    /// double.MinValue, so a first value sets both.
    /// </summary>
    public class SummaryStatistics
    {
        public double min;
        public double max;
        public double mean;
        public double stdv;
        public int num_data;
        public List<double> data = new List<double>();

        public SummaryStatistics()
        {
            Reset();
        }

        /// <summary>
        /// Copies the values and a separate list of the data, so the copy does not change with
        /// the original.
        /// </summary>
        public SummaryStatistics(SummaryStatistics other)
        {
            min = other.min;
            max = other.max;
            mean = other.mean;
            stdv = other.stdv;
            num_data = other.num_data;
            data = new List<double>(other.data);
        }

        public static SummaryStatistics getEmptyStats()
        {
            return new SummaryStatistics();
        }

        /// <summary>
        /// Back to empty statistics, in place.
        /// </summary>
        public void Reset()
        {
            min = double.MaxValue;
            max = double.MinValue;
            mean = 0.0;
            stdv = 0.0;
            num_data = 0;
            data.Clear();
        }

        /// <summary>
        /// True when the summary values match; the data lists are not compared.
        /// </summary>
        public bool hasSameValues(SummaryStatistics other)
        {
            return other != null
                && min == other.min
                && max == other.max
                && mean == other.mean
                && stdv == other.stdv
                && num_data == other.num_data;
        }
    }
}
