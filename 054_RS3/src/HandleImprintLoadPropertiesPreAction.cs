/*
 * This snapshots each load imprint property when it is constructed: its install stage, its removal
 * stage and a copy of its stage factor table. The snapshots go into three lists indexed like the
 * property list, so undoing a stage change can put them back.
 */
using System.Collections.Generic;
using LORRAVIA;
using LORRAVIA.StageFactors;

namespace RS3
{
    public class HandleImprintLoadPropertiesPreAction : StageChangedPreAction
    {
        #region Private Fields

        private readonly List<LoadImprintProperty> _properties;
        private readonly List<Stage> _oldInstallStages = new List<Stage>();
        private readonly List<Stage> _oldRemovalStages = new List<Stage>();
        private readonly List<StageDictionary<LoadStageFactors>> _oldStageFactors = new List<StageDictionary<LoadStageFactors>>();

        #endregion

        #region Constructor

        public HandleImprintLoadPropertiesPreAction(List<LoadImprintProperty> properties)
        {
            _properties = properties;
            foreach (var p in _properties)
            {
                _oldInstallStages.Add(p.Duration.InstallationStage);
                _oldRemovalStages.Add(p.Duration.RemovalStage);
                // A copy is kept rather than the live table because the post action clears and
                // refills that table in place. A property without load conditions gets null, which
                // keeps the indexes aligned.
                _oldStageFactors.Add(p.LoadConditions?.StageFactors != null ? new StageDictionary<LoadStageFactors>(p.LoadConditions.StageFactors) : null);
            }
        }

        #endregion

        public override bool Undo()
        {
            for (var i = 0; i < _properties.Count; i++)
            {
                var property = _properties[i];
                // Properties flagged IsAdded are skipped. Index i must still match the list order
                // seen at construction.
                if (!property.IsAdded)
                {
                    property.Duration.InstallationStage = _oldInstallStages[i];
                    property.Duration.RemovalStage = _oldRemovalStages[i];
                    if (property.LoadConditions != null)
                    {
                        property.LoadConditions.StageFactors = _oldStageFactors[i];
                    }
                }
            }
            return true;
        }
    }
}
