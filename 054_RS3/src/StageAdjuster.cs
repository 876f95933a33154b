/*
 * This picks valid install and removal stages after the project's stage list changes and builds
 * paired undoable actions that apply those choices. GetStageChangedActionList makes one pre and
 * post pair for the seismic loading, one for each load geometry node, one for each imported bolt
 * node, and one for all load imprint properties. The pre actions snapshot state when constructed,
 * so the list must be built before the stages are edited.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public static class StageAdjuster
    {
        /// <summary>
        /// A null or deleted stage falls back to the first stage. With no stages at all, the given
        /// value, possibly null, is returned.
        /// </summary>
        public static Stage GetInstallStage(Stage installStage, RS3Project proj)
        {
            if (installStage == null || !proj.Stages.Contains(installStage))
            {
                if (proj.Stages.Count != 0)
                    return proj.Stages[0];
            }

            return installStage;
        }

        /// <summary>
        /// A stage is allowed when proj.lessThanOrEqual(stage, installStage) is false, and
        /// AFTER_LAST is always allowed. A null or disallowed removal stage becomes AFTER_LAST.
        /// </summary>
        public static Stage GetRemovalStage(Stage installStage, Stage removeStage, RS3Project proj)
        {
            var modifiedStage = new List<Stage>();

            foreach (var stage in proj.Stages)
            {
                if (!proj.lessThanOrEqual(stage, installStage))
                    modifiedStage.Add(stage);
            }
            modifiedStage.Add(Stage.AFTER_LAST);

            if (removeStage == null || !modifiedStage.Contains(removeStage))
                return Stage.AFTER_LAST;
            return removeStage;
        }

        public static void GetStageChangedActionList(RS3Project proj, out List<StageChangedPreAction> preActions, out List<StageChangedPostAction> postActions)
        {
            preActions = new List<StageChangedPreAction>();
            postActions = new List<StageChangedPostAction>();

            if (proj.SeismicLoad != null)
            {
                preActions.Add(new HandleSeismicLoadingStageChangedPreAction(proj));
                postActions.Add(new HandleSeismicLoadingStageChangedPostAction(proj));
            }

            if (proj.GeomGraph?.Nodes != null && proj.GeomGraph.Nodes.Any())
            {
                foreach (var node in proj.GeomGraph.Nodes)
                {
                    if (node is LoadGeometryNode loadNode)
                    {
                        preActions.Add(new HandleLoadingStageChangedPreAction(loadNode));
                        postActions.Add(new HandleLoadingStageChangedPostAction(loadNode, proj));
                    }

                    if (node is LORRAVIA.Bolts.ImportedBoltGeometryNode importNode)
                    {
                        preActions.Add(new HandleImportBoltStageChangedPreAction(importNode, proj));
                        postActions.Add(new HandleImportBoltStageChangedPostAction(importNode, proj));
                    }
                }
            }

            // This pair is added unconditionally, even when the project has no loads or nodes.
            preActions.Add(new HandleImprintLoadPropertiesPreAction(proj.PropertyFunctions.LoadImprintProperties));
            postActions.Add(new HandleImprintLoadPropertiesPostAction(proj, proj.PropertyFunctions.LoadImprintProperties));
        }
    }
}
