/*
 * Checks that a copied distribution, reset to normal with mean 5 and deviation 1, gets bounds 2
 * and 8.
 */
using LORRAVIA;
using Xunit;

namespace Tests.DFN
{
    public class StatsDistributionCopyTests
    {
        [Fact]
        public void Copy_SetAllValues_KeepsMinAndMaxUncapped()
        {
            var copy = new StatsDistribution(new StatsDistribution(5.0));

            copy.set_all_values(5.0, StatsDistribution.StatsDistributionType.STATISTICS_NORMAL, 1.0);

            Assert.Equal(2.0, copy.min);
            Assert.Equal(8.0, copy.max);
        }
    }
}
