using Xunit;

namespace Tests.Units
{
    public class FrictionAngleDatumDependencyTests
    {
        private static readonly LORRAVIA.Units MPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
        private static readonly LORRAVIA.Units KPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };

        [Fact]
        public void RS3_MPaToKPa_KeepsTheAngleCutoffs()
        {
            var dependency = new global::RS3.FrictionAngleDatumDependency(null) { peak_cutoff_value = 35.0, residual_cutoff_value = 25.0 };

            dependency.ConvertToUnit(MPa, KPa);

            Assert.Equal(35.0, dependency.peak_cutoff_value, 6);
            Assert.Equal(25.0, dependency.residual_cutoff_value, 6);
        }
    }
}
