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

        [Fact]
        public void OpticsEstimate_PlanarPointsGiveARadius()
        {
            // 100 points on a 10 x 10 square at one height, minPoints 4: the spread is 100 / 100 * 4
            // = 4 per cluster, a disc of radius sqrt(4 / pi), doubled.
            var points = new System.Collections.Generic.List<Point3D>();
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 10; j++)
                    points.Add(new Point3D(i * 10.0 / 9, j * 10.0 / 9, 5));

            Assert.Equal(2 * System.Math.Sqrt(4 / System.Math.PI), OpticsClustering.estimateEpsilon(points, 4), 9);
        }
    }
}
