/*
 * A 3D variant of the statistics property list view model; its only change is to hand out a 3D
 * stats generator.
 */
using System.Windows;

namespace LORRAVIA
{
    public class StatisticsPropertyList3DUCVM : StatisticsPropertyUCVM
    {
        public StatisticsPropertyList3DUCVM(Window parent_, StatisticsPropertyUCVM_Settings settings) : base(parent_, settings)
        {
        }
        public override LORRAVIAStatsPropertyGenerator GetRFCStatsPropertyGenerator(IRFCProperty property, Units units, IStagedProject proj, System.Action regenerationAction = null)
        {
            return new LORRAVIA3DStatsPropertyGenerator(property, units, regenerationAction, null, proj);
        }
    }
}
