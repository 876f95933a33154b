namespace LORRAVIA
{
    /// <summary>
    /// Names of the operations a project's ActiveOperation holds while they run; commands that
    /// must not overlap another operation check for Idle.
    /// </summary>
    public static class OperationMode
    {
        /// <summary>
        /// No operation is running.
        /// </summary>
        public const string Idle = "Idle";

        /// <summary>
        /// The group definition window is open.
        /// </summary>
        public const string DefiningGroups = "DefiningGroups";
    }
}
