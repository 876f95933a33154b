namespace LORRAVIA
{
    /// <summary>
    /// The selection steps of the selection-based tools, as the step indices their base
    /// (SelectionBasedEventHandler) counts from 0: first the objects to act on, then, for the
    /// two-step tools, the object or vertex to move them to.
    /// </summary>
    public static class SelectStep
    {
        /// <summary>
        /// The objects the tool acts on.
        /// </summary>
        public const int MAIN = 0;

        /// <summary>
        /// The polyline whose end the selected polylines are moved to.
        /// </summary>
        public const int ENDPOINT = 1;

        /// <summary>
        /// The vertex the selected line is moved to.
        /// </summary>
        public const int ENDING_VERTEX = 1;
    }
}
