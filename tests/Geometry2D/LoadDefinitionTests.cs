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

        [Fact]
        public void HorizontalLoadVector_PointsRight()
        {
            // Horizontal is "+ve Right", the direction an angle of 0 to the horizontal gives.
            var load = new DistributedLoadDefinition { Orientation = LoadDefinition.eLoadOrientation.Horizontal };

            var vector = load.GetLoadVector();

            Assert.Equal(1.0, vector.X);
            Assert.Equal(0.0, vector.Y);
        }
    }
}
