using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Used to retrieve the desired behaviour when getting a new license from Milarex account.
    /// </summary>
    [DataContract]
    public class LicenseCreationParams
    {
        /// <summary>
        /// List of features which are the minimum required feature for a license.
        /// </summary>
        [DataMember]
        public HashSet<string> MinimumRequiredFeatures { get; set; }

        /// <summary>
        /// The license session id to renew or null to get a new session from the server.
        /// </summary>
        [DataMember]
        public int? LicenseSessionId { get; set; }

        /// <summary>
        /// Behaviour to take if the license session Id is not found. This can only
        /// be used if <code>LicenseSessionId</code> is not null.
        /// </summary>
        [DataMember]
        public LicenseSessionIdNotFoundBehaviour LicenseSessionIdNotFoundBehaviour { get; set; }

        /// <summary>
        /// Specifies how to handle returning the license in the event of timeouts or when the application exits.
        /// </summary>
        [DataMember]
        public LicenseReturnBehavior LicenseReturnBehavior { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }
    }
}
