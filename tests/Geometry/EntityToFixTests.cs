using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    public class EntityToFixTests
    {
        /// <summary>
        /// Geometry repair (InvalidParts, SmallFeatureFinder) merges groups of items to fix that
        /// touch through shared vertices; a group whose items have no vertices stays a group of
        /// its own.
        /// </summary>
        [Fact]
        public void CollapseAdjacentSets_MergesTouchingSets_AndKeepsASetWithoutVertices()
        {
            var vertices = new Dictionary<int, HashSet<int>>
            {
                { 1, new HashSet<int> { 10, 11 } },
                { 2, new HashSet<int> { 11, 12 } },
                { 3, new HashSet<int>() },
            };
            var sets = new HashSet<HashSet<int>>
            {
                new HashSet<int> { 1 },
                new HashSet<int> { 2 },
                new HashSet<int> { 3 },
            };

            EntityToFix.collapseAdjacentSets(ref sets, item => vertices[item]);

            Assert.Equal(2, sets.Count);
            Assert.Contains(sets, set => set.SetEquals(new[] { 1, 2 }));
            Assert.Contains(sets, set => set.SetEquals(new[] { 3 }));
        }
    }
}
