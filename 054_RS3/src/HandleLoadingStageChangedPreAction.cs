/*
 * This records, before the stages change, the install stage, removal stage and a copy of the stage
 * factor table of a load geometry node's parent load operation. Undo restores them and has the
 * node store its applied properties again.
 */
using LORRAVIA;
using LORRAVIA.StageFactors;

namespace RS3
{
    public class HandleLoadingStageChangedPreAction : StageChangedPreAction
    {
        private readonly LoadGeometryNode _node;
        private readonly LoadOperationNode _opNode;
        private readonly Stage _oldInstallStage;
        private readonly Stage _oldRemoveStage;
        private readonly StageDictionary<LoadStageFactors> _oldLoadStageFactors;

        public HandleLoadingStageChangedPreAction(LoadGeometryNode node)
        {
            _node = node;
            _opNode = node.ParentOperation as LoadOperationNode;

            // Without a load operation parent nothing is recorded, and Undo then returns true
            // without changing anything.
            if (_opNode == null)
                return;
            
            _oldInstallStage = _opNode.Duration.InstallationStage;
            _oldRemoveStage = _opNode.Duration.RemovalStage;

            if (_opNode.AppliedProperty is RS3LoadConditions appliedProp)
                    _oldLoadStageFactors = new StageDictionary<LoadStageFactors>(appliedProp.StageFactors);
        }

        public override bool Undo()
        {
            if (_opNode == null)
                return true;

            _opNode.Duration.InstallationStage = _oldInstallStage;
            _opNode.Duration.RemovalStage = _oldRemoveStage;
            // The copy exists only if the applied property was RS3 load conditions at
            // construction, and the cast relies on that.
            if (_oldLoadStageFactors != null)
                ((RS3LoadConditions)_opNode.AppliedProperty).StageFactors = _oldLoadStageFactors;

            _node.storeAppliedProperties();
            return true;
        }
    }
}
