using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests.UserInterface
{
    /// <summary>
    /// Runs 041's own MSTest class of the grid layout (Render.Test.GridLayoutTest, compiled into
    /// the product) through the MSTest adapter. The adapter cannot read the product assembly under
    /// Mono (its WPF types do not load), so this class in the test assembly takes the test
    /// methods over by inheritance; the adapter finds and runs them here.
    /// </summary>
    [TestClass]
    public class GridLayoutTests : global::Render.Test.GridLayoutTest
    {
    }
}
