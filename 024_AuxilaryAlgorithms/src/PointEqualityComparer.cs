using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace AuxilaryAlgorithms
{
    /// <summary>
    /// Equality is decided by hash alone, so points whose coordinates round to the same six
    /// decimals always match, and distinct points can match when their hashes collide.
    /// </summary>
    public sealed class PointEqualityComparer : IEqualityComparer<Point3D>
    {
        private double tolerance_;
        public PointEqualityComparer(double tolerance = 1E-4)
        {
            tolerance_ = tolerance;
        }

        public bool Equals(Point3D x, Point3D y)
        {
            return GetHashCode(x) == GetHashCode(y);
        }

        public int GetHashCode(Point3D pt)
        {
            double tolerance = tolerance_;

            int hash = 23;
            // The hash multiplications overflow silently in the default unchecked context; equal
            // rounded coordinates still always give equal hashes.
            hash = hash * 128 + Math.Round(pt.X + 1E3, 6).GetHashCode();
            hash = hash * 64 + Math.Round(pt.Y + 4E3, 6).GetHashCode();
            hash = hash * 32 + Math.Round(pt.Z + 8E3, 6).GetHashCode();

            return hash;
        }
    }
}
