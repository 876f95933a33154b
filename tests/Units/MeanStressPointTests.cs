using Xunit;

namespace Tests.Units
{
    public class MeanStressPointTests
    {
        private static readonly LORRAVIA.Units MPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
        private static readonly LORRAVIA.Units KPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };

        [Fact]
        public void RS3_MPaToKPa_ConvertsMeanStressAsPressureAndKeepsStrain()
        {
            var point = new global::RS3.MeanStressPoint { PlasticStrain = 0.02, MeanStress = 1.5 };

            point.ConvertToUnit(MPa, KPa);

            Assert.Equal(1500.0, point.MeanStress, 6);
            Assert.Equal(0.02, point.PlasticStrain, 6);
        }
    }
}
