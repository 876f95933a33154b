// Stand-in for devDept.Geometry.SharedEdge (outside library not served by any registry):
// a mesh edge between vertices V1 < V2 with the triangles on its two sides (Dad is -1 on a
// boundary edge, which has one triangle only).
namespace devDept.Geometry
{
    public class SharedEdge
    {
        public int V1 { get; set; }
        public int V2 { get; set; }

        /// <summary>The first triangle found on the edge.</summary>
        public int Mum { get; set; }

        /// <summary>The second triangle on the edge, or -1 when there is none.</summary>
        public int Dad { get; set; } = -1;

        public SharedEdge() { }

        public SharedEdge(int v1, int v2, int mum)
        {
            V1 = v1;
            V2 = v2;
            Mum = mum;
        }

        public override string ToString() => string.Format("{0}-{1} ({2}, {3})", V1, V2, Mum, Dad);
    }
}
