using LORRAVIA;
using Xunit;
using IntersectionType = LORRAVIA.LORRAVIAIntersection.RayTriangleIntersectionType;

namespace Tests.Geometry
{
    public class LORRAVIAIntersectionTests
    {
        /// <summary>
        /// A zero-area triangle (three points on one line) far from the ray is not hit.
        /// </summary>
        [Fact]
        public void RayTriangle_DegenerateTriangleAwayFromRay_IsNone()
        {
            var type = LORRAVIAIntersection.ray_triangle_and_collinear_intersection_type(
                new Vector3(0, 0, 0), new Vector3(1, 0, 0),
                new Vector3(5, 5, 0), new Vector3(6, 5, 0), new Vector3(7, 5, 0),
                out Vector3 point);

            Assert.Equal(IntersectionType.None, type);
        }

        /// <summary>
        /// A ray in the triangle's plane, starting outside it and pointing away from it, misses.
        /// </summary>
        [Fact]
        public void RayTriangle_CoplanarRayPointingAway_IsNone()
        {
            var type = LORRAVIAIntersection.ray_triangle_and_collinear_intersection_type(
                new Vector3(3, 0.25, 0), new Vector3(1, 0, 0),
                new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0),
                out Vector3 point);

            Assert.Equal(IntersectionType.None, type);
        }
    }
}
