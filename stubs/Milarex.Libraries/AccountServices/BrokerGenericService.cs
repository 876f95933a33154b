// Stand-in for Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces.BrokerGenericService
// (the account broker's data contracts, a licence vendor library not served by any registry): a
// generic web service offered to the signed-in account, as the broker sends it.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces
{
    [DataContract]
    public class BrokerGenericService
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool AuthorisationSupported { get; set; }

        [DataMember]
        public TimeSpan AuthorisationMaximumDuration { get; set; }

        [DataMember]
        public List<BrokerGenericEndpoint> Endpoints { get; set; }
    }
}
