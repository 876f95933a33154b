using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Distributions;
using StatsDistributionType = LORRAVIA.StatsDistribution.StatsDistributionType;

namespace LORRAVIA
{
    /// <summary>
    /// Sample statistics of a set of values (count, mean, standard deviation, extremes) and the
    /// fit of a statistical distribution to them. The fit tries each candidate distribution with
    /// parameters taken from the data and keeps the one whose cumulative distribution lies closest
    /// to the data's (the smallest Kolmogorov-Smirnov distance).
    /// </summary>
    public class Statistics
    {
        private readonly List<double> _data = new List<double>();

        /// <summary>
        /// The arguments describe how values were read (the callers pass true, true, 10116: keep
        /// the data, international number format). This class always keeps the data, which the
        /// fit needs, and formats with the format string it is given, so they change nothing.
        /// </summary>
        public Statistics(bool keepData, bool internationalFormat, int numberFormat)
        {
        }

        #region Data

        public void add_data(IEnumerable<double> values)
        {
            _data.AddRange(values);
        }

        /// <summary>
        /// The summary values are worked out from the data whenever they are read, so recalculate
        /// (refresh them now) changes nothing.
        /// </summary>
        public void add_data_point(double value, bool recalculate)
        {
            _data.Add(value);
        }

        public int num_data => _data.Count;

        #endregion

        #region Summary values

        /// <summary>
        /// NaN when there is no data.
        /// </summary>
        public double get_mean()
        {
            return _data.Count > 0 ? _data.Average() : double.NaN;
        }

        /// <summary>
        /// Sample standard deviation (divided by n - 1); 0 with fewer than two values.
        /// </summary>
        public double get_std_dev()
        {
            if (_data.Count < 2)
                return 0.0;
            double m = get_mean();
            return Math.Sqrt(_data.Sum(x => (x - m) * (x - m)) / (_data.Count - 1));
        }

        /// <summary>
        /// NaN when there is no data.
        /// </summary>
        public double get_min()
        {
            return _data.Count > 0 ? _data.Min() : double.NaN;
        }

        /// <summary>
        /// NaN when there is no data.
        /// </summary>
        public double get_max()
        {
            return _data.Count > 0 ? _data.Max() : double.NaN;
        }

        #endregion

        #region Formatting

        /// <summary>
        /// The value written with displayFormat, a .NET numeric format such as "F3".
        /// </summary>
        public static string get_formatted_string(double value, string displayFormat)
        {
            return value.ToString(displayFormat);
        }

        /// <summary>
        /// Whether a distribution of this type is described with a standard deviation.
        /// </summary>
        public static bool has_std_dev(StatsDistributionType distType)
        {
            return StatsDistribution.IsStdvEnabled(distType);
        }

        #endregion

        #region Distribution fit

        /// <summary>
        /// Fits the candidate distributions to the data and writes the best into dist: its type,
        /// the data's mean and standard deviation (for Triangular the mean holds the mode), min and
        /// max at the data's extremes, the best score and the count. Each candidate's distance goes
        /// into dist.scores at its type's index. The candidates are the types selectedDistributions
        /// marks true, or every type the fit knows when it is null: Normal, Uniform, Triangular,
        /// Beta, Exponential, Lognormal and Gamma (Fisher and Poisson are not fitted). A candidate
        /// whose parameters the data cannot give (e.g. Lognormal with a value at or below 0) is
        /// skipped. dist is marked in use. Without data dist is left as it is; when no candidate
        /// fits, the type is None.
        /// </summary>
        public void fit_distribution_to_data(ref StatsDistribution dist, Dictionary<StatsDistributionType, bool> selectedDistributions = null)
        {
            int n = _data.Count;
            if (n == 0)
                return;

            double[] sorted = _data.OrderBy(x => x).ToArray();
            double m = get_mean();
            double s = get_std_dev();
            double lo = sorted[0];
            double hi = sorted[n - 1];

            StatsDistributionType bestType = StatsDistributionType.STATISTICS_NONE;
            double bestScore = double.MaxValue;
            double bestMean = m;

            foreach (StatsDistributionType type in Enum.GetValues(typeof(StatsDistributionType)))
            {
                bool selected;
                if (selectedDistributions != null && !(selectedDistributions.TryGetValue(type, out selected) && selected))
                    continue;

                double centre = m;
                Func<double, double> cdf = CandidateCdf(type, m, s, lo, hi, ref centre);
                if (cdf == null)
                    continue;

                double score = KolmogorovSmirnovDistance(sorted, cdf);
                dist.scores[(int)type] = score;
                if (score < bestScore)
                {
                    bestScore = score;
                    bestType = type;
                    bestMean = centre;
                }
            }

            dist.set_all_values(bestMean, bestType, s, bestMean - lo, hi - bestMean);
            dist.score = bestType == StatsDistributionType.STATISTICS_NONE ? double.NaN : bestScore;
            dist.num_data = n;
        }

        /// <summary>
        /// The cumulative distribution of the given type with parameters from the data's mean m,
        /// standard deviation s and extremes lo, hi; null when the data cannot give them. centre
        /// becomes the value the distribution is described by (the mode for Triangular).
        /// </summary>
        private static Func<double, double> CandidateCdf(StatsDistributionType type, double m, double s, double lo, double hi, ref double centre)
        {
            switch (type)
            {
                case StatsDistributionType.STATISTICS_NORMAL:
                    if (s <= 0.0)
                        return null;
                    return x => Normal.CDF(m, s, x);

                case StatsDistributionType.STATISTICS_UNIFORM:
                    if (hi <= lo)
                        return null;
                    return x => ContinuousUniform.CDF(lo, hi, x);

                case StatsDistributionType.STATISTICS_TRIANGULAR:
                    {
                        if (hi <= lo)
                            return null;
                        // The mean of a triangular distribution is (min + mode + max) / 3.
                        double mode = Math.Max(lo, Math.Min(hi, 3.0 * m - lo - hi));
                        centre = mode;
                        return x => Triangular.CDF(lo, hi, mode, x);
                    }

                case StatsDistributionType.STATISTICS_BETA:
                    {
                        if (hi <= lo || s <= 0.0)
                            return null;
                        // Method of moments on the data rescaled to 0..1.
                        double range = hi - lo;
                        double sm = (m - lo) / range;
                        double sv = s * s / (range * range);
                        double common = sm * (1.0 - sm) / sv - 1.0;
                        double a = sm * common;
                        double b = (1.0 - sm) * common;
                        if (a <= 0.0 || b <= 0.0)
                            return null;
                        return x => Beta.CDF(a, b, Math.Max(0.0, Math.Min(1.0, (x - lo) / range)));
                    }

                case StatsDistributionType.STATISTICS_EXPONENTIAL:
                    if (lo < 0.0 || m <= 0.0)
                        return null;
                    return x => Exponential.CDF(1.0 / m, x);

                case StatsDistributionType.STATISTICS_LOGNORMAL:
                    {
                        if (lo <= 0.0 || s <= 0.0)
                            return null;
                        double sigma = Math.Sqrt(Math.Log(1.0 + s * s / (m * m)));
                        double mu = Math.Log(m) - 0.5 * sigma * sigma;
                        return x => LogNormal.CDF(mu, sigma, x);
                    }

                case StatsDistributionType.STATISTICS_GAMMA:
                    {
                        if (lo <= 0.0 || s <= 0.0)
                            return null;
                        double shape = m * m / (s * s);
                        double rate = m / (s * s);
                        return x => Gamma.CDF(shape, rate, x);
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Largest gap between the data's step cumulative distribution and cdf, checked on both
        /// sides of every step.
        /// </summary>
        private static double KolmogorovSmirnovDistance(double[] sorted, Func<double, double> cdf)
        {
            int n = sorted.Length;
            double distance = 0.0;
            for (int i = 0; i < n; i++)
            {
                double f = cdf(sorted[i]);
                distance = Math.Max(distance, Math.Max(f - (double)i / n, (double)(i + 1) / n - f));
            }
            return distance;
        }

        #endregion
    }
}
