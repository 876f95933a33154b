/*
 * Checks that copyFrom gives the copy its own data point rows: changing a copied row's ratio from
 * 1.5 to 4 must leave the source row at 1.5.
 */
using Xunit;
using SHANSEPPoints = global::Slide3.SHANSEPPoints;
using SHANSEPStrength = global::Slide3.SHANSEPStrength;

namespace Tests.Slide3
{
    /// <summary>
    /// 030's SHANSEP shear strength and its overconsolidation table.
    /// </summary>
    public class SHANSEPStrengthTests
    {
        [Fact]
        public void CopyFrom_EditingACopiedRowLeavesTheSourceTableUnchanged()
        {
            var source = new SHANSEPStrength(null);
            source.DataPoints.Add(new SHANSEPPoints { Depth = 2, OverconsolidationRatio = 1.5 });
            var copy = new SHANSEPStrength(null);
            copy.copyFrom(source);

            // If the copy shared row objects with the source, this write would also change
            // source.DataPoints[0], and the assert would see 4.
            copy.DataPoints[0].OverconsolidationRatio = 4;

            Assert.Equal(1.5, source.DataPoints[0].OverconsolidationRatio);
        }
    }
}
