using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Thrown by the Milarex Account broker when an error occurs.
    /// </summary>
    /// <remarks>
    /// This class is the base type for all account specific exceptions that may be thrown. It is suitable to catch 
    /// this class type if desired.
    /// </remarks>
    [Serializable]
    [KnownType(typeof(MilarexAccountSessionDisposedException))]
    [KnownType(typeof(MilarexAccountAuthenticationFailureException))]
    [KnownType(typeof(MilarexAccountNetworkFailureException))]
    [KnownType(typeof(MilarexAccountBrokerConnectionFailureException))]
    public class MilarexAccountException : Exception
    {
        /// <summary>
        /// The SessionId the exception was thrown from, null if the SessionId was unknown.
        /// </summary>
        public int? SessionId { get; set; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="message">The ToString() value of the exception.</param>
        /// <param name="innerException">The internal exception that was thrown before this exception was falsely
        /// caught.</param>
        public MilarexAccountException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MilarexAccountException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the
        /// exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the
        /// source or destination.</param>
        protected MilarexAccountException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must match the one written in GetObjectData, or deserialisation throws. A
            // null SessionId is written and read back as null, meaning the session was unknown.
            // Derived exceptions pass info straight to this constructor, so they carry SessionId
            // without extra code.
            SessionId = (int?)info.GetValue("SessionId", typeof(int?));
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="SerializationInfo"/> with information about the 
        /// exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the 
        /// exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the 
        /// source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data must be written first so message, inner exception and stack survive.
            // Any field added to this class needs a matching AddValue here and GetValue in the
            // serialisation constructor, or it is lost when the exception crosses a serialisation
            // boundary.
            base.GetObjectData(info, context);
            info.AddValue("SessionId", SessionId);
        }
    }
}
