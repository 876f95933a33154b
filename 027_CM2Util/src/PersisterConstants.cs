namespace CM2Util
{
    /// <summary>
    /// Version written as metadata with the settings and read back to decide which trailing fields
    /// exist.
    /// </summary>
    public class PersisterConstants
    {

        public const string CM2_SETTINGS_VERSION_LABEL = "CM2_SETTINGS_VERSION_LABEL";

        // changelist: change in this value should be commented here!
        // 1.002: Introduced LengthUpperBound and TetQualityThreshold in TetraSettings
        //        Introduced AutoFaceConstraints and AutoVertConstraints in RemeshSettings
        // 1.000: Initial version
        public const double CM2_SETTINGS_VERSION = 1.002;

    }
}
