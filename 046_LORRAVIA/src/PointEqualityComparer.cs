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
            return Cell(x.X, 1000.00) == Cell(y.X, 1000.00)
                && Cell(x.Y, 4000.00) == Cell(y.Y, 4000.00)
                && Cell(x.Z, 8000.00) == Cell(y.Z, 8000.00);
        }

        public Int32 GetHashCode(Point3D pt)
        {
            // With the default 0.0001, X = 0.00004 gives (1000.00004 / 0.0001) rounded to
            // 10000000, the same cell as X = 0.
            Int32 hCode = 23;
            // Each axis is shifted by a fixed offset before rounding; multiplying the running code
            // lets the arithmetic wrap around silently rather than throw.
            hCode = hCode * 128 + Cell(pt.X, 1000.00).GetHashCode();
            hCode = hCode * 64 + Cell(pt.Y, 4000.00).GetHashCode();
            hCode = hCode * 32 + Cell(pt.Z, 8000.00).GetHashCode();

            return hCode;
        }

        /// <summary>
        /// The tolerance cell of one coordinate: the coordinate shifted by the axis offset, divided
        /// by the tolerance and rounded.
        /// </summary>
        private Double Cell(Double v, Double offset)
        {
            return Math.Round((v + offset) / tolerance_);
        }
    }
}
