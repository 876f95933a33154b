using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for GetServiceTokenAsync.
    /// </summary>
    [DataContract]
    public class GetServiceTokenParameters
    {
        /// <summary>
        /// The service to authorise with.
        /// </summary>
        [DataMember]
        public string ServiceName { get; set; }

        /// <summary>
        /// The requested duration for the token to live for.
        /// </summary>
        [DataMember]
        public TimeSpan RequestedDuration { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="serviceName">The service to authorise with.</param>
        /// <param name="requestedDuration">The requested duration for the token to live for.</param>
        public GetServiceTokenParameters(string serviceName, TimeSpan requestedDuration)
        {
            // Neither value is checked: a null name, a zero duration or a negative duration is
            // kept as given. RequestInitiator has no initialiser here, so it is the enum's zero
            // value rather than Automated, unlike the download parameter types.
            ServiceName = serviceName;
            RequestedDuration = requestedDuration;
        }
    }
}
