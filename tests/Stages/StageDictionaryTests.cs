using LORRAVIA;
using LORRAVIA.StageFactors;
using RS3;
using Xunit;

namespace Tests.Stages
{
    /// <summary>
    /// Stage-dependent values (StageDictionary, 046) as a staged project's seismic loading (054)
    /// reads them: the stage order comes from the project (StagedProject, 046).
    /// </summary>
    public class StageDictionaryTests
    {
        /// <summary>
        /// The staged project of 046 with its one abstract member; the suite's own projects need
        /// the WPF graph, which does not load under Mono.
        /// </summary>
        private class StagedTestProject : StagedProject
        {
            public StagedTestProject() : base("", true, null, "")
            {
            }

            public override LORRAVIA.Units GetUnits()
            {
                return Units;
            }
        }

        private readonly StagedTestProject _project = new StagedTestProject();
        private readonly Stage[] _stages = new Stage[4];

        public StageDictionaryTests()
        {
            for (int i = 0; i < _stages.Length; i++)
            {
                _stages[i] = new Stage("Stage " + (i + 1));
                _project.addStage(_stages[i]);
            }
        }

        private RS3SeismicLoading StagedLoading(double coefficient)
        {
            var loading = new RS3SeismicLoading(_project);
            loading.SeismicCoefficient = coefficient;
            loading.UseStageFactors = true;
            return loading;
        }

        private static SeismicLoadingStageFactors Factor(double value)
        {
            return new SeismicLoadingStageFactors { SeismicCoefficient = value };
        }

        [Fact]
        public void BeforeTheFirstEntry_TheDefaultFactorHolds()
        {
            RS3SeismicLoading loading = StagedLoading(0.2);
            loading.StageFactors.Add(_stages[1], Factor(0.5));

            Assert.Equal(0.2, loading.SeismicCoefficientAtStage(_stages[0]), 12);
            Assert.Equal(0.1, loading.SeismicCoefficientAtStage(_stages[1]), 12);
        }

        [Fact]
        public void SettingAgainAtAStage_ReplacesItsValue_AndALaterEntryTakesOverFromItsStage()
        {
            RS3SeismicLoading loading = StagedLoading(1.0);
            loading.StageFactors.Add(_stages[0], Factor(0.5));
            loading.StageFactors.Add(_stages[2], Factor(2.0));
            // A copy of a stage (as read back from a file) is the same stage.
            loading.StageFactors.Add(new Stage(_stages[0]), Factor(0.25));

            Assert.Equal(2, loading.StageFactors.Count);
            Assert.Equal(0.25, loading.SeismicCoefficientAtStage(_stages[1]), 12);
            Assert.Equal(2.0, loading.SeismicCoefficientAtStage(_stages[3]), 12);
        }

        [Fact]
        public void StageOrder_ComesFromTheProject()
        {
            RS3SeismicLoading loading = StagedLoading(1.0);
            loading.StageFactors.Add(_stages[1], Factor(0.5));
            var inserted = new Stage("Inserted first");
            _project.addStageAtIndex(inserted, 0);

            Assert.Equal(1.0, loading.SeismicCoefficientAtStage(inserted), 12);
            Assert.Equal(_stages[1], loading.StageFactors.FirstStage);
        }

        /// <summary>
        /// The node readers call Arxive after loading: entries that repeat the value before them
        /// go, and every stage keeps its value.
        /// </summary>
        [Fact]
        public void Arxive_DropsRepeatedEntries_KeepingTheValueAtEveryStage()
        {
            var dictionary = new StageDictionary<string>(_project, "default");
            dictionary.Add(_stages[0], "rock");
            dictionary.Add(_stages[1], "rock");
            dictionary.Add(_stages[2], "soil");
            dictionary.Add(_stages[3], "soil");

            dictionary.Arxive();

            Assert.Equal(new[] { _stages[0], _stages[2] }, dictionary.Keys);
            Assert.Equal(new[] { "rock", "rock", "soil", "soil" },
                new[] { dictionary[_stages[0]], dictionary[_stages[1]], dictionary[_stages[2]], dictionary[_stages[3]] });
        }

        private class SupportNodes : INodesInStage
        {
            private readonly int[] _nodeIDs;

            public SupportNodes(params int[] nodeIDs)
            {
                _nodeIDs = nodeIDs;
            }

            public int getNodeAt(int index)
            {
                return _nodeIDs[index];
            }
        }

        private ResultsElementStaging<SupportNodes> Support(params (Stage stage, SupportNodes nodes)[] changes)
        {
            var staging = new ResultsElementStaging<SupportNodes>(_stages[0]);
            staging.stagedNodeIDs = new System.Collections.Generic.SortedDictionary<Stage, SupportNodes>(new StageComparer(_project));
            foreach (var change in changes)
            {
                staging.stagedNodeIDs.Add(change.stage, change.nodes);
            }
            return staging;
        }

        /// <summary>
        /// Two supports installed together share a node until the later one's node changes at
        /// stage 3: they no longer match, whichever of the two is asked.
        /// </summary>
        [Fact]
        public void SupportNoding_ComparesUpToTheLaterNodeChange()
        {
            var changedLater = Support((_stages[0], new SupportNodes(1, 2)), (_stages[2], new SupportNodes(1, 20)));
            var unchanged = Support((_stages[0], new SupportNodes(2, 3)));

            Assert.False(unchanged.doesNodingMatch(_project, 0, changedLater, 1));
            Assert.False(changedLater.doesNodingMatch(_project, 1, unchanged, 0));
        }
    }
}
