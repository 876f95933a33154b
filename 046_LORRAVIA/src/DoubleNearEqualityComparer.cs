using System;

namespace GeneralLib
{
    /// <summary>
    /// Near equality of doubles: equal within <see cref="Tolerance"/>, taken relative to the
    /// larger magnitude when that exceeds 1 and absolute otherwise.
    /// </summary>
    public sealed class DoubleNearEqualityComparer : INearEqualityComparer<double>
    {
        public const double Tolerance = 1e-6;

        public static DoubleNearEqualityComparer Instance { get; } = new DoubleNearEqualityComparer();

        private DoubleNearEqualityComparer()
        {
        }

        public bool NearlyEquals(double x, double y)
        {
            // Covers equal infinities; NaN equals nothing.
            if (x == y)
                return true;
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
                return false;
            double scale = Math.Max(1.0, Math.Max(Math.Abs(x), Math.Abs(y)));
            return Math.Abs(x - y) <= Tolerance * scale;
        }
    }
}
