using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Rules imposed on the license session heartbeat.
    /// </summary>
    [DataContract]
    public class MilarexAccountLicenseHostRules
    {
        /// <summary>
        /// The minimum duration for a license, measured in days.
        /// </summary>
        [DataMember]
        public int MinimumDuration { get; set; }

        /// <summary>
        /// The heartbeat interval, represented in seconds.
        /// </summary>
        [DataMember]
        public int HeartbeatInterval { get; set; }
    }
}
