/*
 * After the stages change, this fits every load imprint property to them. A missing or deleted
 * install stage falls back to the first project stage. A removal stage that no longer follows the
 * install stage becomes AFTER_LAST. Each stage factor table keeps only the stages the project
 * still contains.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class HandleImprintLoadPropertiesPostAction : StageChangedPostAction
    {
        #region Private Fields

        private readonly List<LoadImprintProperty> _properties;
        private readonly RS3Project _proj;

        #endregion

        #region Constructor

        public HandleImprintLoadPropertiesPostAction(RS3Project proj, List<LoadImprintProperty> properties)
        {
            _proj = proj;
            _properties = properties;
        }

        #endregion

        public override bool Do()
        {
            foreach (var property in _properties)
            {
                property.Duration.InstallationStage = StageAdjuster.GetInstallStage(property.Duration.InstallationStage, _proj);
                property.Duration.RemovalStage = StageAdjuster.GetRemovalStage(property.Duration.InstallationStage, property.Duration.RemovalStage, _proj);

                if (property.LoadConditions != null)
                {
                    var appliedProp = property.LoadConditions; // The applied property
                    var newList = new List<(Stage, LoadStageFactors)>();
                    // Surviving entries are collected first and the table is then cleared and
                    // refilled, so entries for deleted stages drop out while the rest keep their
                    // order.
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
            }
            return true;
        }
    }
}
