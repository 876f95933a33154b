/*
 * Shared numeric constants: the golden ratio, computed once at type load as (1+√5)/2 ≈ 1.618, and
 * two fixed tolerances.
 */
using System;

namespace LORRAVIA
{
    public class NumericConstants
    {
        public static readonly double GoldenRatio = (1 + Math.Sqrt(5)) / 2;

        public const double UTILITYEPSILONCLONE = 2.220446049250313E-16; // an instance of UtilityMath.EPSILON in LORRAVIA.Core
        public const double DISTANCE_TOLERANCE = 1e-5;

        public NumericConstants()
        {
        }
    }
}
