using LORRAVIA;
using Xunit;

namespace Tests.Units
{
    public class InterfaceUnitConversionTests
    {
        private static readonly LORRAVIA.Units MPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
        private static readonly LORRAVIA.Units KPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };

        [Fact]
        public void BartonBandis_MPaToKPa_ConvertsJcsAndKeepsResidualAngle()
        {
            var bb = new BartonBandisInterface { JCS = 90.0, FrictionAngleResidual = 28.0 };

            bb.ConvertToUnit(MPa, KPa);

            Assert.Equal(90000.0, bb.JCS, 6);
            Assert.Equal(28.0, bb.FrictionAngleResidual, 6);
        }

        [Fact]
        public void MohrCoulomb_MPaToKPa_KeepsResidualAngle()
        {
            var mc = new MohrCoulombInterface { FrictionAngleResidual = 25.0 };

            mc.ConvertToUnit(MPa, KPa);

            Assert.Equal(25.0, mc.FrictionAngleResidual, 6);
        }
    }
}
