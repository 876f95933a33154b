using Xunit;

namespace Tests.Units
{
    public class CohesionPointTests
    {
        private static readonly LORRAVIA.Units MPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
        private static readonly LORRAVIA.Units KPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };

        [Fact]
        public void RS3_MPaToKPa_ConvertsCohesionAsPressureAndKeepsStrain()
        {
            var point = new global::RS3.CohesionPoint { PlasticStrain = 0.02, Cohesion = 1.5 };

            point.ConvertToUnit(MPa, KPa);

            Assert.Equal(1500.0, point.Cohesion, 6);
            Assert.Equal(0.02, point.PlasticStrain, 6);
        }
    }
}
