// Stand-in for devDept.Geometry.ITriangleSupportsNormals (outside library not served by any registry): a triangle
// that holds, for each corner, the index of its normal in the mesh's normal array.
namespace devDept.Geometry
{
    public interface ITriangleSupportsNormals
    {
        int N1 { get; set; }

        int N2 { get; set; }

        int N3 { get; set; }
    }
}
