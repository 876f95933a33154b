using RS3;
using Xunit;

namespace Tests.Units
{
    public class BoltUnitConversionTests
    {
        private static readonly LORRAVIA.Units MPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
        private static readonly LORRAVIA.Units Psf = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_IMPERIAL_PSF };

        [Fact]
        public void TieBack_MetricToImperial_ConvertsTensileCapacityAsForce()
        {
            var bolt = new TieBackBolt();
            bolt.restoreDefaults(MPa);

            bolt.ConvertToUnit(MPa, Psf);

            // 0.1 MN = 22480.894 lb (as a stiffness, 0.1 MN/m would be 6852.176 lb/ft)
            Assert.Equal(22480.894, bolt.TensileCapacity, 3);
        }

        [Fact]
        public void Swellex_MetricToImperial_ConvertsResidualTensileCapacityAsForce()
        {
            var bolt = new SwellexBolt();
            bolt.restoreDefaults(MPa);
            bolt.ResidualTensileCapacity = 0.05;

            bolt.ConvertToUnit(MPa, Psf);

            // 0.05 MN = 11240.447 lb (as a pressure, 0.05 MPa would be 1044.272 psf)
            Assert.Equal(11240.447, bolt.ResidualTensileCapacity, 3);
        }

        [Fact]
        public void PlainStrandCable_MetricToImperial_ConvertsStiffnessLikeItsDefault()
        {
            var bolt = new PlainStrandCableBolt();
            bolt.restoreDefaults(MPa);

            bolt.ConvertToUnit(MPa, Psf);

            // The default 100 is made with the pressure factor, so converting gives the psf
            // default: 100 x 20885.433835 = 2088543.384 (as a force, 22480893.882).
            Assert.Equal(Psf.convert_pressure(100.0, 0), bolt.Stiffness, 0);
        }

        [Fact]
        public void Slide3GeoTextile_MetricToImperial_ConvertsAdhesionOnceAndTheLongTermAndAllowableStrengths()
        {
            var geoTextile = new global::Slide3.GeoTextile { Adhesion = 0.1, LongTermStrength = 0.1, AllowableStrength = 0.1 };

            geoTextile.ConvertToUnit(MPa, Psf);

            // 0.1 MPa = 2088.543 psf (converted twice it would be 43620126.638)
            Assert.Equal(2088.543, geoTextile.Adhesion, 3);
            // 0.1 MN/m = 6852.176 lb/ft, as the maximum tensile strength
            Assert.Equal(6852.176, geoTextile.LongTermStrength, 3);
            Assert.Equal(6852.176, geoTextile.AllowableStrength, 3);
        }
    }
}
