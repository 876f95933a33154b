using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// A server from which a license can be borrowed from.
    /// </summary>
    [DataContract]
    public class LicenseSource
    {
        /// <summary>
        /// The name to display to the user.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Type of license source. 
        /// </summary>
        [DataMember]
        public string LicenseSourceType { get; set; }

        /// <summary>
        /// A flag to specify if the license source is a restricted type.  Where MA information
        /// is restricted from being sent to the SessionHost. Only basic information is allowed.
        /// </summary>
        [DataMember]
        public bool IsRestricted { get; set; }

        // The following are both for Milarex Account

        /// <summary>
        /// The host name of the license server for the license source.
        /// </summary>
        [DataMember]
        public string ServerID { get; set; }

        /// <summary>
        /// The unique key of the license used for authorisation.
        /// </summary>
        [DataMember]
        public string AuthID { get; set; }
    }
}
