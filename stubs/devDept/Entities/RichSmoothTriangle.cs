// Stand-in for devDept.Geometry.RichSmoothTriangle (outside library not served by any registry): a triangle with
// texture coordinate indices (T1..T3) and normal indices (N1..N3) for its corners.
namespace devDept.Geometry
{
    public class RichSmoothTriangle : RichTriangle, ITriangleSupportsNormals
    {
        public int N1 { get; set; }

        public int N2 { get; set; }

        public int N3 { get; set; }

        public RichSmoothTriangle() { }

        public RichSmoothTriangle(int v1, int v2, int v3) : base(v1, v2, v3)
        {
            N1 = v1;
            N2 = v2;
            N3 = v3;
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
