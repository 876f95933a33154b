/*
 * Adds two slip surface results with factors 1.2 and 1.6, then checks that the summary statistics
 * report two data points, a minimum of 1.2 and a maximum of 1.6.
 */
using System.Collections.Generic;
using devDept.Geometry;
using Xunit;
using AllResults = global::Slide3.AllResults;

namespace Tests.Slide3
{
    /// <summary>
    /// 030's set of slip surface results and the factor-of-safety statistics built over them.
    /// </summary>
    public class AllResultsTests
    {
        [Fact]
        public void SummaryStatsAreComputedOnFirstReadAfterResultsAreAdded()
        {
            var results = new AllResults();
            results.AddResult(1, "1", new List<Point3D>(), 1.2, new Point3D(0, 0, 0), null, 0);
            results.AddResult(2, "2", new List<Point3D>(), 1.6, new Point3D(0, 0, 0), null, 0);

            // The statistics are read only after both results are added, so they must include the
            // second result.
            var stats = results.GetSummaryStats();

            Assert.Equal(2, stats.num_data);
            Assert.Equal(1.2, stats.min, 9);
            Assert.Equal(1.6, stats.max, 9);
        }
    }
}
