/*
 * Checks that PostProcessSorter.SortByDependencies puts a step ahead of the step that lists it as
 * a dependency, even when the first step's own list is empty. Step is always ready and always
 * succeeds, so only its Dependencies list differs.
 */
using System.Collections.Generic;
using LORRAVIA.PostProcess;
using Xunit;

namespace Tests.PostProcess
{
    public class PostProcessSorterTests
    {
        private class Step : IPostProcessable, IDependency
        {
            public IList<IPostProcessable> Dependencies { get; } = new List<IPostProcessable>();
            public bool IsPostProcessable() => true;
            public PostProcessResult DoPostProcess() => new PostProcessResult(true);
            public bool ProcessSucceed => true;
        }

        [Fact]
        public void StepWithEmptyDependencyList_IsSortedBeforeItsDependent()
        {
            var first = new Step();
            var second = new Step();
            second.Dependencies.Add(first);

            // The steps go in reverse order, so the sorter must move first ahead of second, and
            // true reports a completed sort.
            Assert.True(PostProcessSorter.SortByDependencies(new IPostProcessable[] { second, first }, out var sorted));
            Assert.Equal(new IPostProcessable[] { first, second }, sorted);
        }
    }
}
