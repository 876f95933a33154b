using System;
using System.Linq;
using DFN3DModel;
using Xunit;

namespace Tests.DFN
{
    /// <summary>
    /// The distributions a stochastic DFN (036) draws its spacings and sizes from: a set of models,
    /// one a type, with the selected one drawing samples truncated to its bounds. The DFN models
    /// themselves derive from a tool type with a WPF colour and do not load under Mono.
    /// </summary>
    public class DistributionModelsTests
    {
        [Fact]
        public void Draws_stay_within_the_bounds_of_each_distribution_and_a_copy_keeps_them()
        {
            // Mean 2, standard deviation 1, bounds 1 below and 1 above the mean.
            var set = new DistributionModels(UnivariateDistributionType.NORMAL, new UnivariateParameters(2, 1, 1, 1));
            foreach (var type in new[] { UnivariateDistributionType.NORMAL, UnivariateDistributionType.EXPONENTIAL,
                UnivariateDistributionType.LOGNORMAL, UnivariateDistributionType.UNIFORM })
            {
                // A new type takes the current one's mean, deviation and bounds.
                set.ChangeDistributionType(type);
                Assert.Equal(type, set.Distribution.Type);
                Assert.Equal((1.0, 3.0), (set.Distribution.Min, set.Distribution.Max));
                Assert.All(set.Distribution.GetTruncatedSamples(2000), v => Assert.InRange(v, 1.0, 3.0));
            }

            var copy = new DistributionModels(set);
            Assert.Equal(UnivariateDistributionType.UNIFORM, copy.Distribution.Type);
            copy.ChangeDistributionType(UnivariateDistributionType.NORMAL);
            Assert.Equal((2.0, 1.0, 1.0, 3.0), (copy.Distribution.Mean, copy.Distribution.StdDev, copy.Distribution.Min, copy.Distribution.Max));
            copy.ChangeDistributionType(UnivariateDistributionType.EXPONENTIAL);
            Assert.Equal((2.0, 1.0, 3.0), (copy.Distribution.Mean, copy.Distribution.Min, copy.Distribution.Max));
        }

        [Fact]
        public void A_negative_bound_is_invalid()
        {
            var set = new DistributionModels(UnivariateDistributionType.NORMAL, new UnivariateParameters(2, 1, 3, 1));
            Assert.False(set.Distribution.IsValid());
            set.ChangeDistributionType(UnivariateDistributionType.EXPONENTIAL);
            Assert.False(set.Distribution.IsValid());
            set.Distribution.UpdateMin(0.5);
            Assert.True(set.Distribution.IsValid());
        }
    }
}
