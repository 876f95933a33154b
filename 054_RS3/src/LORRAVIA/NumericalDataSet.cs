using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A set of result values with their count, extremes, mean and standard deviation, from which
    /// the results layers fill their summary statistics.
    /// </summary>
    public class NumericalDataSet
    {
        /// <summary>
        /// The values of a set. Adding a sequence appends its values in place, so
        /// <c>set.data += other.GetAllData()</c> extends the set.
        /// </summary>
        public class Values : List<double>
        {
            public Values() { }

            public Values(int capacity) : base(capacity) { }

            public static Values operator +(Values values, IEnumerable<double> more)
            {
                values.AddRange(more);
                return values;
            }
        }

        private Values _data = new Values();
        private bool _stale = true;
        private double _min;
        private double _max;
        private double _mean;
        private double _stdDev;

        /// <summary>
        /// The values of the set. Assigning (as <c>+=</c> does) marks the statistics for
        /// recalculation.
        /// </summary>
        public Values data
        {
            get { return _data; }
            set
            {
                _data = value ?? new Values();
                _stale = true;
            }
        }

        /// <summary>
        /// Assigning appends one value to the set. Reading gives 0, so <c>data_point += v</c> and
        /// <c>data_point = data_point + v</c> append v as well.
        /// </summary>
        public double data_point
        {
            get { return 0.0; }
            set
            {
                _data.Add(value);
                _stale = true;
            }
        }

        public int num_data => _data.Count;

        /// <summary>
        /// Empties the set and makes room for the given number of values.
        /// </summary>
        public void initialize_data(int num)
        {
            _data = new Values(Math.Max(num, 0));
            _stale = true;
        }

        public void clear_data()
        {
            _data.Clear();
            _stale = true;
        }

        /// <summary>
        /// Smallest value; double.MaxValue for an empty set.
        /// </summary>
        public double min { get { update(); return _min; } }

        /// <summary>
        /// Largest value; double.MinValue for an empty set.
        /// </summary>
        public double max { get { update(); return _max; } }

        public double mean { get { update(); return _mean; } }

        /// <summary>
        /// Standard deviation of the values about their mean (population form, over n).
        /// </summary>
        public double std_dev { get { update(); return _stdDev; } }

        /// <summary>
        /// Recomputes the extremes, mean and standard deviation from the values.
        /// </summary>
        public void recalculate()
        {
            int n = _data.Count;
            if (n == 0)
            {
                _min = double.MaxValue;
                _max = double.MinValue;
                _mean = 0.0;
                _stdDev = 0.0;
            }
            else
            {
                _min = _data.Min();
                _max = _data.Max();
                _mean = _data.Average();
                double sumSq = 0.0;
                foreach (double v in _data)
                    sumSq += (v - _mean) * (v - _mean);
                _stdDev = Math.Sqrt(sumSq / n);
            }
            _stale = false;
        }

        private void update()
        {
            if (_stale)
                recalculate();
        }

        /// <summary>
        /// A copy of the values.
        /// </summary>
        public List<double> GetAllData()
        {
            return new List<double>(_data);
        }

        /// <summary>
        /// Replaces <paramref name="target"/> with a copy of the values.
        /// </summary>
        public void copy_data_to(ref List<double> target)
        {
            target = new List<double>(_data);
        }

        /// <summary>
        /// The statistics of the set, with a copy of its values.
        /// </summary>
        public SummaryStatistics GetSummaryStats()
        {
            SummaryStatistics stats = SummaryStatistics.getEmptyStats();
            stats.min = min;
            stats.max = max;
            stats.mean = mean;
            stats.stdv = std_dev;
            stats.num_data = num_data;
            copy_data_to(ref stats.data);
            return stats;
        }

        /// <summary>
        /// A Poisson-distributed count with mean <paramref name="lambda"/> (Knuth's method: the
        /// number of uniform draws whose running product stays above e^-lambda). A mean of zero or
        /// less gives 0.
        /// </summary>
        public static int generatePoisson(double lambda, Random random)
        {
            if (lambda <= 0.0)
                return 0;
            double limit = Math.Exp(-lambda);
            double product = random.NextDouble();
            int count = 0;
            while (product > limit)
            {
                count++;
                product *= random.NextDouble();
            }
            return count;
        }
    }
}
