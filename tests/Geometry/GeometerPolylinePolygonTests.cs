using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class GeometerPolylinePolygonTests
    {
        /// <summary>
        /// A polyline segment beside a square, whose extension alone would cross the square's edge,
        /// does not cross the polygon.
        /// </summary>
        [Fact]
        public void CanAnyPolylinesIntersectPolygon_SegmentBesideThePolygon_IsNone()
        {
            var square = new[] { new Point3D(0, 0, 0), new Point3D(10, 0, 0), new Point3D(10, 10, 0), new Point3D(0, 10, 0) };
            var polyline = new[] { new Point3D(20, 5, 0), new Point3D(30, 5, 0) };

            bool any = Geometer.CanAnyPolylinesIntersectPolygon(new List<Point3D[]> { polyline }, new List<Point3D[]> { square },
                out List<IList<Point3D>> endPoints, out List<Geometer.ePolylinePolygonIntersectionType> types);

            Assert.False(any);
            Assert.Equal(Geometer.ePolylinePolygonIntersectionType.POLYLINE_INTERSECTION_NONE, types[0]);
        }
    }
}
