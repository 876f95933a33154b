/*
 * Rounds or truncates a double to a given number of significant digits by scaling it by its power
 * of ten.
 */
using System;

namespace LORRAVIA
{
    public class RoundDouble
    {
        public static double RoundToSignificantDigits(double d, int digits)
        {
            if (d == 0)
                return 0;

            // d/scale falls in [0.1, 1). Example: 1234.5 with 2 digits gives scale 10^4, so
            // 0.12345 rounds to 0.12, giving 1200.
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return scale * Math.Round(d / scale, digits);
        }
        public static double TruncateToSignificantDigits(double d, int digits)
        {
            if (d == 0)
                return 0;

            // This scale leaves exactly the kept digits before the point: 1234.5 with 2 digits
            // gives scale 100, 12.345 truncates to 12, giving 1200.
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1 - digits);
            return scale * Math.Truncate(d / scale);
        }
    }
}
