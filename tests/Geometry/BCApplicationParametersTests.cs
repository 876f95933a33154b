using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class BCApplicationParametersTests
    {
        /// <summary>
        /// Setting a value on the copied wizard parameters (as BC propagation copies them) leaves
        /// the points of the original circle, box and polyline as they were.
        /// </summary>
        [Fact]
        public void Copy_EditingCopiedPointsLeavesTheOriginal()
        {
            var original = new BCApplicationWizardParameters();

            var copy = new BCApplicationWizardParameters(original);
            copy.setCommonValueForAll(7);

            Assert.Equal(100, original.circle.points[0].CommonValue);
            Assert.Equal(100, original.rectangular.points[0].CommonValue);
            Assert.Equal(100, original.polyline.points[0].CommonValue);
        }
    }
}
