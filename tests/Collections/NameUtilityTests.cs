/*
 * Checks that renaming an entry registers its new name, so a unique name built on that name comes
 * back numbered.
 */
using LORRAVIA;
using Xunit;

namespace Tests.Collections
{
    public class NameUtilityTests
    {
        [Fact]
        public void RenamedName_IsNotHandedOutAgainAsUnique()
        {
            var names = new NameUtility();
            names.Add("a", "Wall");

            names.UpdateName("a", "Roof");

            Assert.Equal("Roof 2", names.GetUniqueName("Roof"));
        }
    }
}
