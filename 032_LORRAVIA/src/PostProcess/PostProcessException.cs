using System;

namespace LORRAVIA.PostProcess
{
    /// <summary>
    /// Represents an exception that occurred during a PostProcess operation.
    /// </summary>
    public class PostProcessException : Exception
    {
        /// <summary>
        /// The parameterless form leaves the base Exception default message.
        /// </summary>
        public PostProcessException()
        {
            // Deliberately empty constructor to support proper instantiation.
        }

        /// <summary>
        /// The message passes unchanged to Exception.Message.
        /// </summary>
        public PostProcessException(string message) : base(message)
        {
            // Deliberately empty constructor to support proper instantiation.
        }
    }
}
