using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Provides information on a generic online service.
    /// </summary>
    [DataContract]
    public class MilarexGenericService
    {
        /// <summary>
        /// The friendly name of the service.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The friendly description of the service.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Determines whether the service supports authorisation.
        /// </summary>
        [DataMember]
        public bool AuthorisationSupported { get; set; }

        /// <summary>
        /// The maximum duration of an authorisation token.
        /// </summary>
        [DataMember]
        public TimeSpan AuthorisationMaximumDuration { get; set; }

        /// <summary>
        /// All endpoints that can be accessed through this service.
        /// </summary>
        [DataMember]
        public List<MilarexGenericEndpoint> Endpoints { get; set; }
    }
}
