using System;
using devDept.Geometry;
using Xunit;

namespace Tests.Interpolation
{
    /// <summary>
    /// 005's mapping of a global point into a 10-node tetrahedron's local coordinates.
    /// </summary>
    public class InterpolatorTests
    {
        [Fact]
        public void GlobalToSolidElement10Local_ExactFirstStepOfCentroidLength_ReturnsTheSolution()
        {
            // The reference tetrahedron with its mid-side nodes at the edge midpoints maps local to
            // global one to one, so Newton lands on the point in its first step.
            var nodes = new[]
            {
                new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(0, 0, 1),
                new Point3D(0.5, 0, 0), new Point3D(0.5, 0.5, 0), new Point3D(0, 0.5, 0),
                new Point3D(0, 0, 0.5), new Point3D(0.5, 0, 0.5), new Point3D(0, 0.5, 0.5)
            };
            // As long as the start point (0.25, 0.25, 0.25): sqrt(0.1875).
            double x = Math.Sqrt(0.1875);

            Point3D local = global::Examine3.Interpolator.GlobalToSolidElement10Local(nodes, new Point3D(x, 0, 0));

            Assert.Equal(x, local.X, 6);
            Assert.Equal(0.0, local.Y, 6);
            Assert.Equal(0.0, local.Z, 6);
        }
    }
}
