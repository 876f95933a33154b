/*
 * After the stages change, this fixes the duration and stage factors of the load operation that
 * owns a load geometry node. The install stage falls back to the first project stage, and the
 * removal stage falls back to AFTER_LAST when it no longer follows the install stage. RS3 load
 * conditions keep only the factors for stages that still exist, and the node then stores its
 * applied properties.
 */
using LORRAVIA;
using LORRAVIA.StageFactors;
using System.Collections.Generic;

namespace RS3
{
    public class HandleLoadingStageChangedPostAction : StageChangedPostAction
    {
        private readonly LoadGeometryNode _node;
        private readonly LoadOperationNode _opNode;
        private readonly RS3Project _proj;

        public HandleLoadingStageChangedPostAction(LoadGeometryNode node, RS3Project proj)
        {
            _node = node;
            _opNode = node.ParentOperation as LoadOperationNode;
            _proj = proj;
        }

        public override bool Do()
        {
            // A node whose parent is not a load operation has nothing to adjust, and that case
            // counts as success.
            if (_opNode == null)
            {
                return true;
            }

            _opNode.Duration.InstallationStage =
                StageAdjuster.GetInstallStage(_opNode.Duration.InstallationStage, _proj);
            _opNode.Duration.RemovalStage = StageAdjuster.GetRemovalStage(_opNode.Duration.InstallationStage,
                _opNode.Duration.RemovalStage, _proj);
            
            if (_opNode.AppliedProperty is RS3LoadConditions appliedProp)
            {
                var newList = new List<(Stage, LoadStageFactors)>();
                foreach (var entry in appliedProp.StageFactors.OrderedStageValues())
                {
                    if (appliedProp.StageFactors.ProjectContainsStage(entry.Key))
                    {
                        newList.Add((entry.Key, entry.Value));
                    }
                }

                appliedProp.StageFactors.Clear();
                appliedProp.StageFactors.AddRange(newList);
            }

            _node.storeAppliedProperties();
            return true;
        }
    }
}
