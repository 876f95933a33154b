using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.UserInterface
{
    /// <summary>
    /// Coordinate rows of the property grids (011 2D, 032 3D): the grid shows the row's text and
    /// hands the edited text back to SetString, here under a culture with a decimal comma.
    /// </summary>
    public class CoordinateGridRowTests
    {
        private class Holder : IRFCProperty
        {
            public LORRAVIA2DPoint At { get; set; }
            public Point3D At3D { get; set; }
            public RFCPropertyTree buildTree(IStagedProject proj) { return null; }
        }

        [Fact]
        public void Point_2D_text_read_back_unchanged()
        {
            var holder = new Holder { At = new LORRAVIA2DPoint(1.5, 2) };
            var row = new CAD2DDataGridCoordinateDisplayProperty(holder, "At", typeof(Holder).GetProperty("At"), null);

            TestCulture.In("de-DE", () => row.SetString(row.GetString()));

            Assert.Equal((1.5, 2.0), (holder.At.X, holder.At.Y));
        }

        [Fact]
        public void Point_3D_text_read_back_unchanged()
        {
            var holder = new Holder { At3D = new Point3D(1.5, 2, 3) };
            var row = new DataGridCoordinateDisplayProperty(holder, "At3D", typeof(Holder).GetProperty("At3D"), null);

            TestCulture.In("de-DE", () => row.SetString(row.GetString()));

            Assert.Equal((1.5, 2.0, 3.0), (holder.At3D.X, holder.At3D.Y, holder.At3D.Z));
        }

        [Fact]
        public void Numbers_without_parentheses_leave_the_point_unchanged()
        {
            var holder = new Holder { At = new LORRAVIA2DPoint(1.5, 2), At3D = new Point3D(1.5, 2, 3) };
            new CAD2DDataGridCoordinateDisplayProperty(holder, "At", typeof(Holder).GetProperty("At"), null).SetString("4,5");
            new DataGridCoordinateDisplayProperty(holder, "At3D", typeof(Holder).GetProperty("At3D"), null).SetString("4,5,6");

            Assert.Equal((1.5, 2.0, 1.5, 2.0, 3.0), (holder.At.X, holder.At.Y, holder.At3D.X, holder.At3D.Y, holder.At3D.Z));
        }
    }
}
