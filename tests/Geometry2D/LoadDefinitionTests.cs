using LORRAVIA;
using Xunit;

namespace Tests.Geometry2D
{
    /// <summary>
    /// Load definitions of 026 as a load node copies them (LoadNode clones its definition).
    /// </summary>
    public class LoadDefinitionTests
    {
        [Fact]
        public void InducedLoadClone_KeepsTheMagnitude()
        {
            var load = new InducedLoadDefinition { Magnitude = 5 };

            var copy = (InducedLoadDefinition)load.Clone();

            Assert.Equal(5, copy.Magnitude);
        }
    }
}
