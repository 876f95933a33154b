/*
 * After the stages change, this moves the seismic loading start stage to the first stage if it is
 * missing or deleted. It also rebuilds the stage factor table, keeping in order only the entries
 * whose stages the project still contains.
 */
using LORRAVIA;
using LORRAVIA.StageFactors;
using System.Collections.Generic;

namespace RS3
{
    public class HandleSeismicLoadingStageChangedPostAction : StageChangedPostAction
    {
        private readonly RS3Project _proj;


        public HandleSeismicLoadingStageChangedPostAction(RS3Project proj)
        {
            _proj = proj;

        }

        public override bool Do()
        {
            RS3SeismicLoading sl = _proj.SeismicLoad;
            // Seismic loading has only a start stage, so no removal stage is adjusted here.
            sl.StartStage = StageAdjuster.GetInstallStage(sl.StartStage, _proj);

            var newList = new List<(Stage, SeismicLoadingStageFactors)>();
            foreach (var entry in sl.StageFactors.OrderedStageValues())
            {
                if (sl.StageFactors.ProjectContainsStage(entry.Key))
                {
                    newList.Add((entry.Key, entry.Value));
                }
            }

            sl.StageFactors.Clear();
            sl.StageFactors.AddRange(newList);

            return true;
        }
    }
}
