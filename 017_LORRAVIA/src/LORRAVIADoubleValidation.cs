using System;
using System.Globalization;

namespace LORRAVIA
{
    /// <summary>
    /// Checks a number against a range string in interval notation, such as "[0,90]", "(0,1]" or
    /// "(-inf,inf)": a square bracket includes its bound and a round one excludes it. A bound is a
    /// number, "inf" or "-inf", or the name of a property of the backing class, read each time the
    /// range is used so that it follows the current value of that property.
    /// </summary>
    public class LORRAVIADoubleValidation
    {
        private const string OPEN_RANGE = "(-inf,inf)";

        private readonly object _backingClass;
        private readonly bool _minInclusive;
        private readonly bool _maxInclusive;
        private readonly string _minBound;
        private readonly string _maxBound;

        /// <summary>
        /// A null or empty range string accepts every number.
        /// </summary>
        public LORRAVIADoubleValidation(string rangeString, object backingClass)
        {
            _backingClass = backingClass;

            string range = string.IsNullOrWhiteSpace(rangeString) ? OPEN_RANGE : rangeString.Trim();
            _minInclusive = range[0] == '[';
            _maxInclusive = range[range.Length - 1] == ']';

            string[] bounds = range.Substring(1, range.Length - 2).Split(',');
            _minBound = bounds[0].Trim();
            _maxBound = bounds.Length > 1 ? bounds[1].Trim() : "inf";
        }

        /// <summary>
        /// NaN when the bound names a property the backing class does not have.
        /// </summary>
        public double getMinValue()
        {
            return ReadBound(_minBound);
        }

        /// <summary>
        /// NaN when the bound names a property the backing class does not have.
        /// </summary>
        public double getMaxValue()
        {
            return ReadBound(_maxBound);
        }

        /// <summary>
        /// True when the text is a number inside the range. Otherwise message says why; a bound that
        /// cannot be read is not checked.
        /// </summary>
        public bool ParseInput(string input, out string message)
        {
            double value;
            if (!double.TryParse(input, out value))
            {
                message = "Input must be numeric";
                return false;
            }

            return CheckRange(value, out message);
        }

        internal bool CheckRange(double value, out string message)
        {
            message = "";
            double min = getMinValue();
            double max = getMaxValue();

            bool aboveMin = double.IsNaN(min) || (_minInclusive ? value >= min : value > min);
            bool belowMax = double.IsNaN(max) || (_maxInclusive ? value <= max : value < max);
            if (aboveMin && belowMax)
            {
                return true;
            }

            message = string.Format("Input must be in the range {0}{1}, {2}{3}",
                _minInclusive ? "[" : "(", FormatBound(min), FormatBound(max), _maxInclusive ? "]" : ")");
            return false;
        }

        private double ReadBound(string bound)
        {
            switch (bound.ToLowerInvariant())
            {
                case "inf":
                case "+inf":
                    return double.PositiveInfinity;
                case "-inf":
                    return double.NegativeInfinity;
            }

            double number;
            if (double.TryParse(bound, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }

            // The bound is the name of a property of the backing class.
            var property = _backingClass?.GetType().GetProperty(bound);
            if (property?.GetValue(_backingClass) is IConvertible boundValue)
            {
                return boundValue.ToDouble(CultureInfo.InvariantCulture);
            }
            return double.NaN;
        }

        private static string FormatBound(double bound)
        {
            if (double.IsPositiveInfinity(bound))
            {
                return "inf";
            }
            if (double.IsNegativeInfinity(bound))
            {
                return "-inf";
            }
            return bound.ToString();
        }
    }
}
