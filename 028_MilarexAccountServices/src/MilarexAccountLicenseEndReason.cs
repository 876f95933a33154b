using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Used to notify the account server as to why the application is returning a license.
    /// </summary>
    [DataContract]
    public class MilarexAccountLicenseEndReason
    {
        /// <summary>
        /// Used to notify the account server as to the reason as to why the application is returning a license.
        /// </summary>
        [DataMember]
        public string ReasonCode { get; set; }

        /// <summary>
        /// Used to notify who returned the license.
        /// </summary>
        [DataMember]
        public string RequesterEmail { get; set; }

        /// <summary>
        /// Used to notify who returned the license. If the name is not
        /// known then use the requesters email.
        /// </summary>
        [DataMember]
        public string RequesterFirstName { get; set; }

        /// <summary>
        /// Used to notify who returned the license. If the name is not
        /// known then use the requesters email.
        /// </summary>
        [DataMember]
        public string RequesterLastName { get; set; }

        /// <summary>
        /// Used to notify the time of the request to end the license session.
        /// </summary>
        [DataMember]
        public DateTime RequestTime { get; set; }
    }
}
