using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for GetDownloadRules.
    /// </summary>
    [DataContract]
    public class GetDownloadRulesParameters
    {
        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; } = RequestInitiator.Automated;
    }
}
