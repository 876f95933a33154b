/*
 * Converts a reinforced concrete liner layer's metric defaults to imperial psf and checks the
 * reinforcement weight per length. It also checks that setting a standard layer's unit weight
 * raises PropertyChanged with that property's name.
 */
using LORRAVIA;
using Xunit;

namespace Tests.Units
{
    public class LinerUnitConversionTests
    {
        private static readonly LORRAVIA.Units MPa = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA };
        private static readonly LORRAVIA.Units Psf = new LORRAVIA.Units { Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_IMPERIAL_PSF };

        [Fact]
        public void ReinforcedConcrete_MetricToImperial_ConvertsSteelSetWeightToPoundsPerFoot()
        {
            var layer = new ReinforcedConcreteLinerLayer(null);
            // The metric defaults are loaded first, so the weight starts at a known metric value
            // before conversion.
            layer.restoreDefaults(MPa);

            layer.ConvertToUnit(MPa, Psf);

            // 37.1 kg/m = 37.1 x 2.2046 lb / 3.2808 ft = 24.930 lb/ft
            Assert.Equal(24.930, layer.ReinforcementUnitWeight, 3);
        }

        [Fact]
        public void StandardLayer_SetUnitWeight_RaisesUnitWeightChange()
        {
            var layer = new StandardLinerLayer(null);
            string raised = null;
            // Only the last raised name is kept, so the test checks the final PropertyChanged
            // raised by the setter.
            layer.PropertyChanged += (s, e) => raised = e.PropertyName;

            layer.Unit_weight = 24;

            Assert.Equal("Unit_weight", raised);
        }
    }
}
