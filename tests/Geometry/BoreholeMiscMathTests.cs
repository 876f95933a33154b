using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class BoreholeMiscMathTests
    {
        /// <summary>
        /// Two crossing lines give their meeting point; two skew lines (one lifted by 1 in Z) do
        /// not intersect.
        /// </summary>
        [Fact]
        public void LineLineIntersection_CrossingLinesMeetAndSkewLinesDoNot()
        {
            bool crossing = BoreholeMiscMath.CalculateLineLineIntersection(
                new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(1, -1, 0), new Point3D(1, 1, 0),
                out Point3D point, out _);
            bool skew = BoreholeMiscMath.CalculateLineLineIntersection(
                new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(1, -1, 1), new Point3D(1, 1, 1),
                out _, out _);

            Assert.True(crossing);
            Assert.Equal(1.0, point.X, 9);
            Assert.Equal(0.0, point.Y, 9);
            Assert.False(skew);
        }
    }
}
