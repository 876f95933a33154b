using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Treats two points as equal when their coordinates round to the same tolerance cell on every
    /// axis.
    /// </summary>
    public sealed class PointEqualityComparer : IEqualityComparer<Point3D>
    {
        private Double tolerance_;

        // tolerance is in the default units of the project
        // Convert to project default units in called function
        public PointEqualityComparer(Double tolerance = 0.0001)
        {
            tolerance_ = tolerance;
        }

        public Boolean Equals(Point3D x, Point3D y)
        {
            // Equality compares the cells themselves, so two points in different cells whose
            // hashes collide do not count as equal.
            Double d = tolerance_;
            return Math.Round((x.X + 1000.00) / d) == Math.Round((y.X + 1000.00) / d)
                && Math.Round((x.Y + 4000.00) / d) == Math.Round((y.Y + 4000.00) / d)
                && Math.Round((x.Z + 8000.00) / d) == Math.Round((y.Z + 8000.00) / d);
        }

        public Int32 GetHashCode(Point3D pt)
        {
            // With the default 0.0001, X = 0.00004 gives (1000.00004 / 0.0001) rounded to
            // 10000000, the same cell as X = 0.
            Double d = tolerance_;

            Int32 hCode = 23;
            // Each axis is shifted by a fixed offset before rounding; multiplying the running code
            // lets the arithmetic wrap around silently rather than throw.
            hCode = hCode * 128 + Math.Round((pt.X + 1000.00) / d).GetHashCode();
            hCode = hCode * 64 + Math.Round((pt.Y + 4000.00) / d).GetHashCode();
            hCode = hCode * 32 + Math.Round((pt.Z + 8000.00) / d).GetHashCode();

            return hCode;
        }
    }
}
