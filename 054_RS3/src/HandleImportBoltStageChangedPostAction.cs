/*
 * After the project's stages change, this resets one imported bolt node's install and removal
 * stages so that both name stages the project still has. The new stages are chosen by
 * StageAdjuster and applied by running an EditSingleImportedBoltsAction with the node's current
 * name, geometry, bolt data and auto-remove flag. Only when that edit succeeds are they written
 * back into the node's staging settings.
 */
using LORRAVIA;
using LORRAVIA.Bolts;

namespace RS3
{
    public class HandleImportBoltStageChangedPostAction : StageChangedPostAction
    {
        private readonly RS3Project _proj;
        private readonly ImportedBoltGeometryNode _node;


        public HandleImportBoltStageChangedPostAction(ImportedBoltGeometryNode node, RS3Project proj)
        {
            _node = node;
            _proj = proj;
        }

        public override bool Do()
        {
            Stage newInstallStage = StageAdjuster.GetInstallStage(_node.Property.StagingSettings.InstallStage, _proj);
            // The removal stage is chosen from the already adjusted install stage, so it always
            // lands after the stage the bolt now starts in.
            Stage newRemoveStage =
                StageAdjuster.GetRemovalStage(newInstallStage, _node.Property.StagingSettings.RemovalStage, _proj);
            bool ok = (new EditSingleImportedBoltsAction(_node, _node.Name,
                _node.BoltGeometryDataList, _node.Property.ImportedBoltData, new
                    StagingSettings(_proj.Stages, newInstallStage, newRemoveStage),
                _node.BoltAppProps.AutoRemoveInExcavated)).Do();

            if (ok)
            {
                _node.Property.StagingSettings.InstallStage = newInstallStage;
                _node.Property.StagingSettings.RemovalStage = newRemoveStage;
            }

            return ok;
        }
    }
}
