using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Thrown by the milarex account broker when a connection can not be established with its service.
    /// </summary>
    [Serializable]
    public class MilarexAccountNetworkFailureException : MilarexAccountException
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="message">The ToString() value of the exception.</param>
        /// <param name="innerException">The internal exception that was thrown before this exception was falsely
        /// caught.</param>
        public MilarexAccountNetworkFailureException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="MilarexAccountNetworkFailureException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the 
        /// exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the 
        /// source or destination.</param>
        protected MilarexAccountNetworkFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
