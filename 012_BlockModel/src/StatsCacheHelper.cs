/*
 * Caches the minimum, maximum and mean of a double-valued query, computed in one pass either at
 * construction or on first request. Once initialized is set it is never reset, so the values are
 * not recomputed afterwards.
 */
using System;

namespace BlockModel
{
    public class StatsCacheHelper: IContineousNumericValueHavingBlockModelQuery
    {
        protected IValueIterableBlockModelQuery<double> internalQuery;
        bool initialized = false;
        double _min;
        double _max;
        double _mean;

        public StatsCacheHelper(IValueIterableBlockModelQuery<double> internalQuery, bool initOnCreation = false)
        {
            this.internalQuery = internalQuery;
            // Passing initOnCreation as true computes the stats immediately.
            if (initOnCreation)
                Compute();
        }

        /// <summary>
        /// An empty query leaves all three at 0 rather than at the starting extremes.
        /// double.MinValue is the most negative double, so any real value replaces it.
        /// </summary>
        private void Compute()
        {
            _min = double.MaxValue;
            _max = double.MinValue;

            var count = 0;
            var sum = 0d;
            foreach (var value in internalQuery.ValuesInQuery())
            {
                _min = Math.Min(_min, value);
                _max = Math.Max(_max, value);

                sum += value;
                count++;
            }

            if (count > 0)
            {
                _mean = sum / count;
            }
            else
            {
                _mean = 0;
                _max = 0;
                _min = 0;
            }

            initialized = true;
        }
        public double max()
        {
            if (!initialized)
                Compute();
            return _max;
        }
        public double mean()
        {
            if (!initialized)
                Compute();
            return _mean;
        }
        public double min()
        {
            if (!initialized)
                Compute();
            return _min;
        }

        /// <summary>
        /// The constructor argument reads initialized before the initializer runs, and the
        /// initializer calls min, max and mean on this instance. Cloning therefore computes the
        /// original's stats if needed and copies them across, and the clone shares the same inner
        /// query reference.
        /// </summary>
        public StatsCacheHelper Clone()
        {
            return new StatsCacheHelper(internalQuery, this.initialized)
            {
                _min = this.min(),
                _max = this.max(),
                _mean = this.mean()
            };
        }
    }
}
