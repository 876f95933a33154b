namespace LORRAVIA.PostProcess
{
    /// <summary>
    /// Represents the result of any Post-Processed operation.
    /// </summary>
    public class PostProcessResult
    {
        /// <summary>
        /// A boolean that indicates whether the corresponding
        /// post process operation has succeeded.
        /// </summary>
        public bool Succeed { get; private set; } = false;

        /// <summary>
        /// The error message associated with this object, if any.
        /// </summary>
        public string ErrorMessage { get; private set; } = null;

        /// <summary>
        /// Create a new instance of this object.
        /// </summary>
        public PostProcessResult(bool succeed, string errorMsg = "")
        {
            Succeed = succeed;
            // A success built through the factory gets an empty string, not null, as its message.
            ErrorMessage = errorMsg;
        }

        /// <summary>
        /// Creates and returns a new <see cref="PostProcessResult"/> instance with success state.
        /// </summary>
        public static PostProcessResult MakePostProcessSuccess()
        {
            return new PostProcessResult(true);
        }

        /// <summary>
        /// Creates and returns a new <see cref="PostProcessResult"/> instance with failure state and a specified
        /// error message.
        /// </summary>
        /// <param name="errorMsg">A message describing the failure.</param>
        public static PostProcessResult MakePostProcessFailure(string errorMsg)
        {
            // Failure keeps whatever message is given, including null or empty.
            return new PostProcessResult(false, errorMsg);
        }
    }
}
