/*
 * Extends the range-checked unit conversion by rounding each converted value to a number of
 * significant digits. The rounding happens before the range check and before the value is
 * returned.
 */
using LORRAVIA.Unit;
using System;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public class UnitConverterRoundableWrapperWithRange : UnitConverterWrapperWithRange
    {
        public UnitConverterRoundableWrapperWithRange(String outputUnit, UnitType expectedUnitType, String rangeString, object backingClass)
        : base(outputUnit, expectedUnitType, rangeString, backingClass)
        {
        }

        protected override (ErrorInfo error, double value) GetConversionResult(string input, int digits = -1)
        {
            var raw = base.GetConversionResult(input);
            var error = raw.error;
            var value = RoundToSignificantDigits(raw.value, digits);
            return (error, value);
        }

        private static double RoundToSignificantDigits(double value, int significantDigits)
        {
            if (value == 0)
                return 0;
            // Scale is the power of ten just above |value|, which puts value/scale in [0.1, 1) so
            // that Math.Round keeps significantDigits digits. Example: 1234.5 with 3 digits gives
            // a scale of 10^4; 0.12345 rounds to 0.123, and the result is 1230.
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) + 1);
            return Math.Round(value / scale, significantDigits) * scale;
        }
    }
}
