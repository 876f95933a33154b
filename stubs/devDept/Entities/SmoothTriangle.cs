// Stand-in for devDept.Geometry.SmoothTriangle (outside library not served by any registry): an index triangle that
// also holds, for each corner, the index of its normal in the mesh's normal array.
namespace devDept.Geometry
{
    public class SmoothTriangle : IndexTriangle, ITriangleSupportsNormals
    {
        public int N1 { get; set; }

        public int N2 { get; set; }

        public int N3 { get; set; }

        public SmoothTriangle() { }

        public SmoothTriangle(int v1, int v2, int v3) : base(v1, v2, v3) { }

        public SmoothTriangle(int v1, int v2, int v3, int n1, int n2, int n3) : base(v1, v2, v3)
        {
            N1 = n1;
            N2 = n2;
            N3 = n3;
        }

        /// <summary>Reverses the winding; the normal indices follow their corners.</summary>
        public override void FlipNormal()
        {
            base.FlipNormal();
            int n = N2;
            N2 = N3;
            N3 = n;
        }
    }
}
