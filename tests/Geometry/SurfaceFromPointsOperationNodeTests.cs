/*
 * Checks that SimplifyPointCloud with null parameters returns the input points unchanged;
 * Assert.Equal compares the lists element by element, so both the count and the order must match.
 */
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class SurfaceFromPointsOperationNodeTests
    {
        [Fact]
        public void SimplifyPointCloud_NoParameters_KeepsAllPoints()
        {
            var points = new List<Point3D> { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0) };

            List<Point3D> result = SurfaceFromPointsOperationNode.SimplifyPointCloud(points, null);

            Assert.Equal(points, result);
        }
    }
}
