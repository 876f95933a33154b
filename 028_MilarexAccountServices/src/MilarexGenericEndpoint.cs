using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Provides information about a service endpoint.
    /// </summary>
    [DataContract]
    public class MilarexGenericEndpoint
    {
        /// <summary>
        /// The service name of the endpoint.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The service URI of the endpoint.
        /// </summary>
        [DataMember]
        public Uri Url { get; set; }
    }
}
