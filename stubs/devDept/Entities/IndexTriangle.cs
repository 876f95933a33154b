// Stand-in for devDept.Geometry.IndexTriangle (outside library not served by any registry): a triangle given by the
// indices of its three vertices in a mesh's vertex array, in counter-clockwise order seen from its front.
namespace devDept.Geometry
{
    public class IndexTriangle : IndexLine
    {
        public int V3 { get; set; }

        public IndexTriangle() { }

        public IndexTriangle(int v1, int v2, int v3) : base(v1, v2)
        {
            V3 = v3;
        }

        /// <summary>A plain triangle on the other triangle's vertex indices.</summary>
        public IndexTriangle(IndexTriangle another) : this(another.V1, another.V2, another.V3) { }

        /// <summary>The three vertex indices in V1, V2, V3 order.</summary>
        public int[] ToArray() => new[] { V1, V2, V3 };

        /// <summary>Reverses the winding (V2 and V3 swap), so the normal points the other way.</summary>
        public virtual void FlipNormal()
        {
            int v = V2;
            V2 = V3;
            V3 = v;
        }

        public override bool Equals(IndexLine other) => base.Equals(other) && ((IndexTriangle)other).V3 == V3;

        public override bool Equals(object obj) => obj is IndexLine other && Equals(other);

        public override int GetHashCode() => unchecked(base.GetHashCode() * 397 ^ V3);

        public override string ToString() => V1 + ", " + V2 + ", " + V3;
    }
}
