namespace LORRAVIA
{
    /// <summary>
    /// The result of an action run on a background worker: whether it succeeded, how it ended,
    /// a message for the user and the project (container) it ran on. The worker holds it as its
    /// Result while the action runs, so the action can set the exit state and message.
    /// </summary>
    public class AsyncActionArg
    {
        public AsyncActionArg()
        {
        }

        public AsyncActionArg(object container)
        {
            Container = container;
        }

        /// <summary>
        /// Whether the action succeeded.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// How the action ended; NotSet until someone sets it.
        /// </summary>
        public ExitState ExitState { get; set; } = ExitState.NotSet;

        /// <summary>
        /// A message about the outcome for the user, or null.
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// The project (or other container) the action ran on.
        /// </summary>
        public object Container { get; set; }

        /// <summary>
        /// The text to show for a failed action: a cancelled one says so, otherwise the given
        /// text followed by the action's message when it has one.
        /// </summary>
        public string Interpret(string failureText)
        {
            if (ExitState == ExitState.Cancelled)
                return "Operation cancelled";
            if (string.IsNullOrEmpty(Msg))
                return failureText;
            return string.IsNullOrEmpty(failureText) ? Msg : failureText + ":\n\n" + Msg;
        }
    }
}
