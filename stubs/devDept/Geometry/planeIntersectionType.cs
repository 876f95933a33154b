// Stand-in for devDept.Geometry.planeIntersectionType (outside library not served by any registry):
// how two planes meet (see Plane.Intersection).
namespace devDept.Geometry
{
    public enum planeIntersectionType
    {
        NoIntersection,
        Coincident,
        Sloping
    }
}
