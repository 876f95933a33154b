// Stand-in for CGALInterop.Mesh (native geometry wrapper, not in this source): a triangle mesh as
// its vertices and index triangles. A new mesh has neither (null).
namespace CGALInterop
{
    public class Mesh
    {
        public Point3D[] Vertices { get; set; }

        public IndexTriangle[] Triangles { get; set; }
    }
}
