using Xunit;

namespace Tests.Units
{
    public class HardeningSoilStrengthTests
    {
        private static readonly LORRAVIA.Units MPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
        private static readonly LORRAVIA.Units KPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };

        [Fact]
        public void RS3_KPaToMPa_ConvertsInitialMeanStressAsPressure()
        {
            var strength = new global::RS3.HardeningSoilStrength(null) { InitialMeanStress = 100.0 };

            strength.ConvertToUnit(KPa, MPa);

            Assert.Equal(0.1, strength.InitialMeanStress, 6);
        }
    }
}
