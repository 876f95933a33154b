using System;

namespace LORRAVIA
{
    /// <summary>
    /// Small numeric helpers: NaN and tolerance tests, angle conversion, clamping, bit queries on
    /// flag masks and ordered index pairs.
    /// </summary>
    public static class NumericExtensions
    {
        public static bool IsNaN(this double value)
        {
            return double.IsNaN(value);
        }

        /// <summary>
        /// True when the two values differ by no more than tolerance; NaN is equal to nothing.
        /// </summary>
        public static bool IsEqualTo(this double value, double other, double tolerance = 1e-9)
        {
            return Math.Abs(value - other) <= tolerance;
        }

        public static double ToDegrees(this double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        public static double ToRadians(this double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// The value held inside min..max.
        /// </summary>
        public static double Clip(this double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static int Clip(this int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// The fractional part of value / divisor, from 0 up to 1; e.g. 7.5 by 2 gives 0.75 and
        /// -0.5 by 2 gives 0.75.
        /// </summary>
        public static double RemainderAsFraction(this double value, double divisor)
        {
            double quotient = value / divisor;
            return quotient - Math.Floor(quotient);
        }

        /// <summary>
        /// True when the two masks share a set bit.
        /// </summary>
        public static bool AnyCommonBit(this uint value, uint other)
        {
            return (value & other) != 0u;
        }

        /// <summary>
        /// The bits of value that are also set in mask.
        /// </summary>
        public static uint MaskBits(this uint value, uint mask)
        {
            return value & mask;
        }

        /// <summary>
        /// Bit bitIndex (0 is the lowest) of value, as 1u or 0u.
        /// </summary>
        public static uint GetBit(this uint value, int bitIndex)
        {
            return (value >> bitIndex) & 1u;
        }

        /// <summary>
        /// Index of the highest set bit (0 is the lowest bit), or -1 when value is 0; e.g. 2048
        /// gives 11.
        /// </summary>
        public static int HighestSetBit(this uint value)
        {
            int index = -1;
            while (value != 0)
            {
                value >>= 1;
                index++;
            }
            return index;
        }

        /// <summary>
        /// Index of the lowest set bit (0 is the lowest bit) below bitLimit, or -1 when no bit
        /// below bitLimit is set; e.g. 2044 gives 2.
        /// </summary>
        public static int LowestSetBit(uint value, int bitLimit = 32)
        {
            for (int i = 0; i < bitLimit && i < 32; i++)
            {
                if (GetBit(value, i) == 1u)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Number of set bits; e.g. 2044 gives 9.
        /// </summary>
        public static int NumSetBits(uint value)
        {
            int count = 0;
            while (value != 0)
            {
                count += (int)(value & 1u);
                value >>= 1;
            }
            return count;
        }

        /// <summary>
        /// The pair with the smaller value first, so (3, 1) and (1, 3) give the same key.
        /// </summary>
        public static Tuple<int, int> GetOrderedTupleForPair(int first, int second)
        {
            return first <= second ? Tuple.Create(first, second) : Tuple.Create(second, first);
        }
    }
}
