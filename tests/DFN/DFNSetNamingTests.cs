using LORRAVIA;
using Tooler.Utils;
using Xunit;

namespace Tests.DFN
{
    /// <summary>
    /// The names the DFN tool (052's DFN3DToolViewModel) gives the sets its Add and Copy buttons
    /// make: a free name through Namer, registered under the set's ID in the tool's NameUtility,
    /// which holds the library's set names. The view model itself holds the DFN models, which do
    /// not load under Mono, so the rule is run here as its commands run it.
    /// </summary>
    public class DFNSetNamingTests
    {
        private static string Name(NameUtility names, string id, string name)
        {
            return names.AddOrMakeUniqueName(id, Namer.TryGetUniqueName(names, name));
        }

        [Fact]
        public void Added_and_copied_sets_get_names_no_other_set_has()
        {
            var names = new NameUtility();
            names.Add("library", "DFN");

            // Add: "DFN", numbered; Copy: "<source> Copy", numbered.
            Assert.Equal("DFN 2", Name(names, "a", "DFN"));
            Assert.Equal("DFN 3", Name(names, "b", "DFN"));
            Assert.Equal("DFN Copy", Name(names, "c", "DFN Copy"));
            Assert.Equal("DFN Copy 2", Name(names, "d", "DFN Copy"));
            Assert.Equal("DFN 2 Copy", Name(names, "e", "DFN 2 Copy"));
        }
    }
}
