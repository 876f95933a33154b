using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// The default clustering radii: OptimalEps for the seismic-data import and the OPTICS
    /// estimate used when no epsilon is given.
    /// </summary>
    public class ClusteringEpsilonTests
    {
        [Fact]
        public void OptimalEps_TwoPointsGiveTheirDistance()
        {
            var points = new[] { new Point4D(0, 0, 0, 0), new Point4D(3, 4, 0, 0) };

            Assert.Equal(5.0, OptimalEps.GetOptimalEps(points), 9);
        }
    }
}
