using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Return borrowed license parameters.
    /// </summary>
    [DataContract]
    public class ReturnBorrowedLicenseParameters
    {
        /// <summary>
        /// The license session id to return.
        /// </summary>
        [DataMember]
        public string LicenseSessionId { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }

        /// <summary>
        /// Specifies the parent window handle for any GUI elements the request spawns.
        /// Use <see cref="IntPtr.Zero" /> for no parent window.
        /// </summary>
        [DataMember]
        public IntPtr ParentWindow { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="licenseSessionId">The license session id to return.</param>
        public ReturnBorrowedLicenseParameters(string licenseSessionId)
        {
            // The id is kept as given, so null is not rejected. ParentWindow stays IntPtr.Zero,
            // meaning no owner window, and RequestInitiator is the enum's zero value because this
            // type sets no default.
            LicenseSessionId = licenseSessionId;
        }
    }
}
