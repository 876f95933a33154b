/*
 * Converts RS3 material data between the MPa and kPa systems and checks which values scale.
 * Cohesion, mean stress and initial mean stress are scaled by 1000 as pressures. Plastic strain
 * and the friction angle cutoffs stay as they are.
 */
using Xunit;

namespace Tests.Units
{
    public class RS3UnitConversionTests
    {
        private static readonly LORRAVIA.Units MPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
        private static readonly LORRAVIA.Units KPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_KPA };

        [Fact]
        public void RS3_MPaToKPa_ConvertsCohesionAndMeanStressAsPressureAndKeepsStrain()
        {
            var cohesionPoint = new global::RS3.CohesionPoint { PlasticStrain = 0.02, Cohesion = 1.5 };
            var meanStressPoint = new global::RS3.MeanStressPoint { PlasticStrain = 0.02, MeanStress = 1.5 };

            cohesionPoint.ConvertToUnit(MPa, KPa);
            meanStressPoint.ConvertToUnit(MPa, KPa);

            // 1.5 MPa x 1000 = 1500 kPa; the dimensionless plastic strain of 0.02 must come
            // through unchanged.
            Assert.Equal(1500.0, cohesionPoint.Cohesion, 6);
            Assert.Equal(0.02, cohesionPoint.PlasticStrain, 6);
            Assert.Equal(1500.0, meanStressPoint.MeanStress, 6);
            Assert.Equal(0.02, meanStressPoint.PlasticStrain, 6);
        }

        [Fact]
        public void RS3_KPaToMPa_ConvertsInitialMeanStressAsPressure()
        {
            var strength = new global::RS3.HardeningSoilStrength(null) { InitialMeanStress = 100.0 };

            // Going from kPa to MPa divides by 1000, so 100 kPa becomes 0.1 MPa.
            strength.ConvertToUnit(KPa, MPa);

            Assert.Equal(0.1, strength.InitialMeanStress, 6);
        }

        [Fact]
        public void RS3_MPaToKPa_KeepsTheAngleCutoffs()
        {
            var dependency = new global::RS3.FrictionAngleDatumDependency(null) { peak_cutoff_value = 35.0, residual_cutoff_value = 25.0 };

            // The cutoffs are angles, so a change between two pressure units must leave 35 and 25
            // as they are.
            dependency.ConvertToUnit(MPa, KPa);

            Assert.Equal(35.0, dependency.peak_cutoff_value, 6);
            Assert.Equal(25.0, dependency.residual_cutoff_value, 6);
        }
    }
}
