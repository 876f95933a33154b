/*
 * This records an imported bolt node's install and removal stages when it is constructed. Undoing
 * a stage change re-applies them through an EditSingleImportedBoltsAction that keeps the node's
 * other data.
 */
using LORRAVIA;
using LORRAVIA.Bolts;

namespace RS3
{
    public class HandleImportBoltStageChangedPreAction : StageChangedPreAction
    {
        private readonly RS3Project _proj;
        private readonly ImportedBoltGeometryNode _node;
        private readonly Stage _oldInstallStage;
        private readonly Stage _oldRemoveStage;

        public HandleImportBoltStageChangedPreAction(ImportedBoltGeometryNode node, RS3Project proj)
        {
            _node = node;
            // These stages are captured in the constructor, so the action must be built before the
            // stages are edited.
            _oldInstallStage = node.Property.StagingSettings.InstallStage;
            _oldRemoveStage = node.Property.StagingSettings.RemovalStage;
            _proj = proj;
        }

        public override bool Undo()
        {
            bool ok = (new EditSingleImportedBoltsAction(_node, _node.Name,
                _node.BoltGeometryDataList, _node.Property.ImportedBoltData, new
                    StagingSettings(_proj.Stages, _oldInstallStage, _oldRemoveStage),
                _node.BoltAppProps.AutoRemoveInExcavated)).Do();

            return ok;
        }
    }
}
