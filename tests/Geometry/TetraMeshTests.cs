using CM2Util;
using devDept.Geometry;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// 027's tetrahedral mesher wrapper over the CM2 stand-in (which meshes nothing).
    /// </summary>
    public class TetraMeshTests
    {
        /// <summary>
        /// Settings without a mesher: the mesher made for the run is kept, so its pathology sites
        /// can be read afterwards.
        /// </summary>
        [Fact]
        public void RunWithoutASettingsMesher_KeepsTheMesherItMade()
        {
            var pts = new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(0, 0, 1) };
            var mts = new[] { new IndexTriangle(0, 2, 1), new IndexTriangle(0, 1, 3), new IndexTriangle(0, 3, 2), new IndexTriangle(1, 2, 3) };
            var tm = new TetraMesh(mts, pts) { Settings = new TetraSettings() };

            tm.Run();

            Assert.NotNull(tm.Pathologies);
        }
    }
}
