/*
 * Checks that CopyFrom gives the copy its own list of function points, so clearing the source's
 * list afterwards leaves the copy's one point.
 */
using LORRAVIA.UserDefSupport;
using Xunit;
using eFailureType = global::Slide3.eFailureType;
using SlideFailureType = global::Slide3.SlideFailureType;

namespace Tests.Slide3
{
    /// <summary>
    /// 030's failure type of a user-defined bolt.
    /// </summary>
    public class SlideFailureTypeTests
    {
        [Fact]
        public void CopyFrom_ClearingTheSourcePointsLeavesTheCopysPoints()
        {
            var source = new SlideFailureType(eFailureType.TENSILE);
            source.functionPoints.Add(new UserDefSupportPoints { Distance = 5, Capacity = 100 });
            var copy = new SlideFailureType(eFailureType.TENSILE);
            copy.CopyFrom(source);

            // The source is cleared after the copy; if the copy held the same list, Assert.Single
            // would find it empty.
            source.functionPoints.Clear();

            Assert.Single(copy.functionPoints);
        }
    }
}
