using Xunit;
using GeoTextile = global::Slide3.GeoTextile;

namespace Tests.Slide3
{
    /// <summary>
    /// 030's geotextile reinforcement and its conversion between unit systems.
    /// </summary>
    public class GeoTextileTests
    {
        private static readonly LORRAVIA.Units KPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };
        private static readonly LORRAVIA.Units Psf = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_IMPERIAL_PSF };

        [Fact]
        public void MetricToImperial_ConvertsAdhesionOnce()
        {
            var geoTextile = new GeoTextile { Adhesion = 100 };

            geoTextile.ConvertToUnit(KPa, Psf);

            // 100 kPa = 2088.543 psf (converted twice it would be 43620.127)
            Assert.Equal(2088.543, geoTextile.Adhesion, 3);
        }
    }
}
