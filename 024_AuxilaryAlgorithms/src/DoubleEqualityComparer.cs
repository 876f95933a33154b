/*
 * Treats two doubles as equal when they match after rounding to 3 decimals, so 1.2344 and 1.2341
 * both become 1.234 and match.
 */
using System;
using System.Collections.Generic;

namespace AuxilaryAlgorithms
{
    public sealed class DoubleEqualityComparer : IEqualityComparer<double>
    {
        public bool Equals(double x, double y)
        {
            // compare only 3 decimals
            return Math.Round(x, 3) == Math.Round(y, 3);
        }

        public int GetHashCode(double f)
        {
            // compare only 3 decimals
            return Math.Round(f, 3).GetHashCode();
        }
    }
}
