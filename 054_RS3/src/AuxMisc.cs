/*
 * Rounds a double to a given number of significant digits, scaling it below one before rounding.
 */
using System;

namespace RS3
{
    public class AuxMisc
    {
        internal static double RoundToSigFig(double d, int digits)
        {
            if (d == 0.0) return 0.0;
            var mul = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return mul * Math.Round(d / mul, digits);
        }
    }
}
