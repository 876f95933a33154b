// Stand-in for devDept.Geometry.IndexLine (outside library not served by any registry): a segment given by the
// indices of its two end vertices in a vertex array.
using System;

namespace devDept.Geometry
{
    public class IndexLine : ICloneable, IEquatable<IndexLine>
    {
        public int V1 { get; set; }

        public int V2 { get; set; }

        public IndexLine() { }

        public IndexLine(int v1, int v2)
        {
            V1 = v1;
            V2 = v2;
        }

        public virtual object Clone() => MemberwiseClone();

        /// <summary>Same indices in the same order (and, for triangles, the same third index).</summary>
        public virtual bool Equals(IndexLine other) => !(other is null) && GetType() == other.GetType() && V1 == other.V1 && V2 == other.V2;

        public override bool Equals(object obj) => obj is IndexLine other && Equals(other);

        public override int GetHashCode() => unchecked(V1 * 397 ^ V2);

        public override string ToString() => V1 + ", " + V2;
    }
}
