using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for borrowing a license.
    /// </summary>
    [DataContract]
    public class BorrowLicenseParams
    {
        /// <summary>
        /// The list of required products for borrowing the license.
        /// </summary>
        [DataMember]
        public HashSet<ProductLicense> RequiredProducts { get; set; }

        /// <summary>
        /// Required license duration for borrowing the license.
        /// </summary>
        [DataMember]
        public DateTimeOffset ExpiryDate { get; set; }

        /// <summary>
        /// Optional checkout start date.
        /// </summary>
        [DataMember]
        public DateTimeOffset MinimumMaintenanceDate { get; set; }

        /// <summary>
        /// Optional source of the borrowed license. Used when re-borrowing a license.
        /// </summary>
        [DataMember]
        public LicenseSource LicenseSource { get; set; }

        /// <summary>
        /// Specifies the parent window handle for any GUI elements the request spawns.
        /// Use <see cref="IntPtr.Zero" /> for no parent window.
        /// </summary>
        [DataMember]
        public IntPtr ParentWindow { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Denotes if there is a format this license needs to conform to. This will be
        /// queued up if used before being sent to the backend.
        /// </summary>
        [DataMember]
        public string LicenseFormat { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }
    }
}
