// Stand-in for devDept.Geometry.polygonStatusType (outside library not served by any registry):
// where one polygon lies against another (see Polygon2D.IsPolygonInside).
namespace devDept.Geometry
{
    public enum polygonStatusType
    {
        Outside,
        Inside,
        Intersecting
    }
}
