using System.Collections.Generic;
using System.Linq;
using Xunit;
using ColumnCorners = global::Slide3.ColumnCorners;
using ColumnInfo = global::Slide3.ColumnInfo;
using SurfaceResultNode = global::Slide3.SurfaceResultNode;

namespace Tests.Slide3
{
    /// <summary>
    /// 030's stamp mesh of a slip surface: the corner heights a column shares with its active
    /// neighbours in the column grid, indexed [x][y].
    /// </summary>
    public class SurfaceResultNodeTests
    {
        private static ColumnInfo Column(double zbase) =>
            new ColumnInfo { m_isActive = true, corners = Enumerable.Range(0, 5).Select(i => new ColumnCorners { Zbase = zbase, Zsurf = 10 }).ToArray() };

        [Fact]
        public void GridWiderThanItIsHighSharesCornersWithTheRightNeighbour()
        {
            // Two columns along x, one row along y.
            var grid = new List<List<ColumnInfo>> { new List<ColumnInfo> { Column(5) }, new List<ColumnInfo> { Column(1) } };

            SurfaceResultNode.UnifyBottomPoints(grid, 0, 0, out ColumnCorners[] corners);

            Assert.Equal(1, corners[3].Zbase);
            Assert.Equal(5, corners[4].Zbase);
        }
    }
}
