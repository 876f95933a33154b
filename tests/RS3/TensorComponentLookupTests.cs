/*
 * Initialize counts as the first sample, so 39,999 increments of 2.0 give count 40,000 and mean
 * 2.0.
 */
using Xunit;

namespace Tests.RS3
{
    public class TensorComponentLookupTests
    {
        [Fact]
        public void Average_Of40000Samples_IsTheirMean()
        {
            var lookup = new global::RS3.TensorComponentLookup();
            lookup.initialize(2.0, null);
            for (int i = 1; i < 40000; i++)
            {
                lookup.increment(2.0);
            }

            lookup.average();

            Assert.Equal(40000, lookup.count);
            Assert.Equal(2.0, lookup.value, 6);
        }
    }
}
