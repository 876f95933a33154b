/*
 * Gives read-only access to the installation and removal stages of a staging source's duration,
 * with each stage's name and a position number. Every value is read from the source on each
 * access.
 */
namespace LORRAVIA
{
    public class StagingDerivedData
    {
        #region Construction
        public StagingDerivedData(IStagingSource stagingSource)
        {
            StagingSource = stagingSource;
        }
        #endregion

        #region Properties
        public IStagingSource StagingSource { get; }
        public Stage InstallationStage
        {
            get => StagingSource.Duration.InstallationStage;
        }
        public string InstallationStageName
        {
            get => InstallationStage.Name;
        }
        public int InstallationStageNumber
        {
            get => getStageNumber(InstallationStage);
        }
        public Stage RemovalStage
        {
            get => StagingSource.Duration.RemovalStage;
        }
        public string RemovalStageName
        {
            get => RemovalStage.Name;
        }
        public int RemovalStageNumber
        {
            get => getStageNumber(RemovalStage);
        }
        #endregion


        #region Helper Functions
        /// <summary>
        /// Numbering puts the sentinel stages around the real ones: BEFORE_FIRST_STAGE is 0, a real
        /// stage is its index plus 1, and AFTER_LAST_STAGE is NumStages plus 1. Example: with 4
        /// stages, index 2 gives 3 and after-last gives 5.
        /// </summary>
        private int getStageNumber(Stage stage)
        {
            if (stage == StagingSource.BEFORE_FIRST_STAGE)
            {
                return 0;
            }
            else if (stage == StagingSource.AFTER_LAST_STAGE)
            {
                return 1 + StagingSource.NumStages;
            }
            else
            {
                return 1 + StagingSource.getStageIndex(stage);
            }
        }
        #endregion
    }
}
