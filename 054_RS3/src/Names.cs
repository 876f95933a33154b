namespace RS3
{
    /// <summary>
    /// Name markers shared by the support element generation.
    /// </summary>
    public static class Names
    {
        /// <summary>
        /// Marks the UID of a liner the staging generated rather than one the user drew; a liner
        /// the user drew is preferred when both meet a beam.
        /// </summary>
        public const string GEN_NAME = "<stage generated>";
    }
}
