// Stand-in for devDept.Serialization.contentType (outside library not served by any registry): what a file of the vendor's binary format holds.

namespace devDept.Serialization
{
    public enum contentType
    {
        Geometry,
        Tessellation,
        GeometryAndTessellation,
    }
}
