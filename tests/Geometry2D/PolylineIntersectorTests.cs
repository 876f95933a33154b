using System.Collections.Generic;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry2D
{
    /// <summary>
    /// 026's polyline intersector, as the geometry rules use it.
    /// </summary>
    public class PolylineIntersectorTests
    {
        /// <summary>
        /// An eps of 0 asks for the derived tolerance, which also covers the self-intersection
        /// pass: the last segment ends 1e-10 above the first and touches it.
        /// </summary>
        [Fact]
        public void ZeroEps_SelfIntersectionUsesTheDerivedTolerance()
        {
            var poly1 = new PolylineIntersectionPoints(new Intersecting2DPolyline(new List<LORRAVIA2DPoint>
            {
                new LORRAVIA2DPoint(0, 0), new LORRAVIA2DPoint(2, 0), new LORRAVIA2DPoint(2, 1), new LORRAVIA2DPoint(1, 1e-10),
            }, false), null);
            var poly2 = new PolylineIntersectionPoints(new Intersecting2DPolyline(new List<LORRAVIA2DPoint>
            {
                new LORRAVIA2DPoint(10, 10), new LORRAVIA2DPoint(11, 10),
            }, false), null);

            new LORRAVIAPolylineIntersector().intersect(poly1, poly2, 0, new VertexIntersectionMapper());

            Assert.True(poly1[0].AnyIntersected());
        }
    }
}
