/*
 * Checks how interface material properties change units: JCS converts as a pressure, residual
 * friction angles stay as they are, and geosynthetic stiffnesses use the joint-stiffness factor
 * rather than the pressure factor.
 */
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

            // 90 MPa is 90000 kPa, a pressure factor of 1000.
            Assert.Equal(90000.0, bb.JCS, 6);
            // An angle in degrees has no unit to convert, so it must come back unchanged.
            Assert.Equal(28.0, bb.FrictionAngleResidual, 6);
        }

        [Fact]
        public void MohrCoulomb_MPaToKPa_KeepsResidualAngle()
        {
            var mc = new MohrCoulombInterface { FrictionAngleResidual = 25.0 };

            mc.ConvertToUnit(MPa, KPa);

            Assert.Equal(25.0, mc.FrictionAngleResidual, 6);
        }

        [Fact]
        public void GeosyntheticHyperbolic_MPaToKsf_ConvertsStiffnessesAsJointStiffness()
        {
            var ksf = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_IMPERIAL_KSF };
            var gh = new GeosyntheticHyperbolicInterface { NormalStiffness = 1.0, ShearStiffness = 2.0 };

            gh.ConvertToUnit(MPa, ksf);

            // 1 MPa/m is 6.366 ksf/ft, the factor of the defaults (as a pressure, 1 MPa would be
            // 20.885 ksf).
            Assert.Equal(6.366, gh.NormalStiffness, 6);
            // 2 MPa/m gives twice the normal value, 2 x 6.366 = 12.732 ksf/ft.
            Assert.Equal(12.732, gh.ShearStiffness, 6);
        }
    }
}
