using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class GuideUnitTests
    {
        /// <summary>
        /// An axis guide colours its X, Y and Z lines red, green and blue, so the axes can be told apart.
        /// </summary>
        [Fact]
        public void GuideColor_XYZAxes_AreRedGreenBlue()
        {
            Assert.Equal(GuideUnit.RED, GuideUnit.GuideColor(new Vector3D(1, 0, 0)));
            Assert.Equal(GuideUnit.GREEN, GuideUnit.GuideColor(new Vector3D(0, 1, 0)));
            Assert.Equal(GuideUnit.BLUE, GuideUnit.GuideColor(new Vector3D(0, 0, 1)));
        }
    }
}
