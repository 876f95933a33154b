using System;

namespace LORRAVIA
{
    /// <summary>
    /// Comparison and hashing of two dimensional coordinate pairs by their X and Y.
    /// </summary>
    public static class IRFC2DComparableExtension
    {
        /// <summary>
        /// True when X and Y each differ by no more than tolerance.
        /// </summary>
        public static bool IsEqualTo<T>(this T value, T other, double tolerance = 1e-9) where T : IRFC2DComparable
        {
            return Math.Abs(value.X - other.X) <= tolerance && Math.Abs(value.Y - other.Y) <= tolerance;
        }

        /// <summary>
        /// A hash of X and Y; pairs with exactly equal coordinates give the same hash.
        /// </summary>
        public static int Get2DComparableHashCode<T>(this T value) where T : IRFC2DComparable
        {
            unchecked
            {
                return (value.X.GetHashCode() * 397) ^ value.Y.GetHashCode();
            }
        }
    }
}
