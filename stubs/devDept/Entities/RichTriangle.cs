// Stand-in for devDept.Geometry.RichTriangle (outside library not served by any registry): an index triangle that
// also holds, for each corner, the index of its texture coordinate.
namespace devDept.Geometry
{
    public class RichTriangle : IndexTriangle
    {
        public int T1 { get; set; }

        public int T2 { get; set; }

        public int T3 { get; set; }

        public RichTriangle() { }

        /// <summary>Texture coordinates indexed like the vertices.</summary>
        public RichTriangle(int v1, int v2, int v3) : base(v1, v2, v3)
        {
            T1 = v1;
            T2 = v2;
            T3 = v3;
        }

        public RichTriangle(int v1, int v2, int v3, int t1, int t2, int t3) : base(v1, v2, v3)
        {
            T1 = t1;
            T2 = t2;
            T3 = t3;
        }

        /// <summary>Reverses the winding; the texture indices follow their corners.</summary>
        public override void FlipNormal()
        {
            base.FlipNormal();
            int t = T2;
            T2 = T3;
            T3 = t;
        }
    }
}
