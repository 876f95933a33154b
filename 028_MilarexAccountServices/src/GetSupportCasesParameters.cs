using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Represents the parameters passed into GetSupportCases.
    /// </summary>
    [DataContract]
    public class GetSupportCasesParameters
    {
        /// <summary>
        /// Filter to only cases that are open if set to true.
        /// </summary>
        [DataMember]
        public bool OpenCasesOnly { get; set; }

        /// <summary>
        /// Filter to only cases that were created after this date.
        /// </summary>
        [DataMember]
        public DateTimeOffset? CasesSinceDateOnly { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }
    }
}
