using System.Collections.Generic;
using devDept.Geometry;
using Xunit;
using BCInterpolator = global::Slide3.BCInterpolator;

namespace Tests.Slide3
{
    /// <summary>
    /// The TIN interpolator (030's BCInterpolator) that Slide3DComputeFileWriter builds from a
    /// non-uniform load's points and asks for the magnitude at each face node.
    /// </summary>
    public class Slide3LoadInterpolationTests
    {
        /// <summary>
        /// A node inside a triangle's box but beyond the load points cannot be interpolated; a
        /// node on an edge gets the value along that edge.
        /// </summary>
        [Fact]
        public void NodeBeyondTheLoadPoints_IsNotInterpolated()
        {
            var interpolator = new BCInterpolator(new Dictionary<Point3D, double>
            {
                { new Point3D(0, 0, 0), 0 }, { new Point3D(10, 0, 0), 10 }, { new Point3D(0, 10, 0), 20 }
            });

            Assert.False(interpolator.Interpolate_TINTriangulation(new Point3D(8, 8, 0), out _));
            Assert.True(interpolator.Interpolate_TINTriangulation(new Point3D(5, 5, 0), out double onEdge));
            Assert.Equal(15, onEdge, 6);
        }
    }
}
