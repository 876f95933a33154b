using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// License session rules.
    /// </summary>
    [DataContract]
    public class MilarexAccountLicenseSessionRules
    {
        /// <summary>
        /// Additional host rules applied.
        /// </summary>
        [DataMember]
        public MilarexAccountLicenseHostRules HostRules { get; set; }
    }
}
