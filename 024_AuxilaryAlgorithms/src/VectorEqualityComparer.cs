using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace AuxilaryAlgorithms
{
    /// <summary>
    /// Equality compares components shifted by a fixed offset, divided by the tolerance and
    /// rounded, so vectors whose components fall in the same tolerance cells always match.
    /// </summary>
    public sealed class VectorEqualityComparer : IEqualityComparer<Vector3D>
    {
        private double tolerance_;
        public VectorEqualityComparer(double tolerance = 1E-4)
        {
            tolerance_ = tolerance;
        }

        public bool Equals(Vector3D x, Vector3D y)
        {
            return Math.Round((x.X + 1E3) / tolerance_) == Math.Round((y.X + 1E3) / tolerance_)
                && Math.Round((x.Y + 4E3) / tolerance_) == Math.Round((y.Y + 4E3) / tolerance_)
                && Math.Round((x.Z + 8E3) / tolerance_) == Math.Round((y.Z + 8E3) / tolerance_);
        }

        public int GetHashCode(Vector3D pt)
        {
            double tolerance = tolerance_;

            int hash = 23;
            // The hash multiplications overflow silently in the default unchecked context; equal
            // rounded components still always give equal hashes.
            hash = hash * 128 + Math.Round((pt.X + 1E3) / tolerance_).GetHashCode();
            hash = hash * 64 + Math.Round((pt.Y + 4E3) / tolerance_).GetHashCode();
            hash = hash * 32 + Math.Round((pt.Z + 8E3) / tolerance_).GetHashCode();

            return hash;
        }
    }
}
