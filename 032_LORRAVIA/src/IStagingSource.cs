namespace LORRAVIA
{
    /// <summary>
    /// Any object deriving from this interface will have with functionality for checking Stage.
    /// </summary>
    public interface IStagingSource
    {
        BoundaryApplicationDuration Duration { get; }
        /// <summary>
        /// Marker stages on either side of the real ones, so a range can start before the first
        /// stage or end after the last.
        /// </summary>
        Stage BEFORE_FIRST_STAGE { get; }

        Stage AFTER_LAST_STAGE { get; }

        int NumStages { get; }

        int getStageIndex(Stage stage);
    }
}
