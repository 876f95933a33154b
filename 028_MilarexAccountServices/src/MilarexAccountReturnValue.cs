using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Provides a basic return type that requires a success in error condition.
    /// </summary>
    /// <typeparam name="T">The return type.</typeparam>
    [DataContract]
    public class MilarexAccountReturnValue<T>
    {
        /// <summary>
        /// Constructs a success return instance.
        /// </summary>
        /// <param name="result">Successful result.</param>
        public MilarexAccountReturnValue(T result)
        {
            // The success path always pairs Success true with NoError, so callers may check either
            // field.
            Success = true;
            ReturnValue = result;
            Error = MilarexAccountErrorCode.NoError;
        }

        /// <summary>
        /// Constructs an error return instance.
        /// </summary>
        /// <param name="errorCode">The error that occurred while performing an action in the service.</param>
        public MilarexAccountReturnValue(MilarexAccountErrorCode errorCode)
        {
            // ReturnValue is left at default(T), null for reference types, so read it only when
            // Success is true.
            Success = false;
            Error = errorCode;
        }

        /// <summary>
        /// Return value.
        /// </summary>
        [DataMember]
        public T ReturnValue { get; set; }

        /// <summary>
        /// Flag for success or failure, True for success, False otherwise.
        /// </summary>
        [DataMember]
        public bool Success { get; set; }

        /// <summary>
        /// Error code.
        /// </summary>
        [DataMember]
        public MilarexAccountErrorCode Error { get; set; }
    }
}
