// Stand-in for devDept.Geometry.segmentIntersectionType (outside library not served by any registry):
// how two 2D segments meet (see Segment2D.Intersection); the default value means they don't.
namespace devDept.Geometry
{
    public enum segmentIntersectionType
    {
        NoIntersection,
        Intersecting,
        Overlapping
    }
}
