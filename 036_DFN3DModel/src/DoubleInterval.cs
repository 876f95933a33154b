using System.Globalization;

namespace DFN3DModel
{
    /// <summary>
    /// A closed interval [Min, Max] of real values, used to bound the parameters of a distribution
    /// (for example persistence, which lies in [0, 1]).
    /// </summary>
    public class DoubleInterval
    {
        public DoubleInterval(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; }
        public double Max { get; }

        /// <summary>
        /// Whether the value lies in the interval, ends included.
        /// </summary>
        public bool IsInInterval(double value)
        {
            return Min <= value && value <= Max;
        }

        /// <summary>
        /// The interval as shown in messages, e.g. "[0, 1]".
        /// </summary>
        public string IntervalInfo()
        {
            return "[" + Min.ToString(CultureInfo.CurrentCulture) + ", " + Max.ToString(CultureInfo.CurrentCulture) + "]";
        }
    }
}
