// Stand-in for Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces.BrokerGenericServiceToken
// (the account broker's data contracts, a licence vendor library not served by any registry): an
// access token for a generic service, as the broker sends it.
using System;
using System.Runtime.Serialization;

namespace Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces
{
    [DataContract]
    public class BrokerGenericServiceToken
    {
        [DataMember]
        public bool CanRenew { get; set; }

        [DataMember]
        public DateTimeOffset CreationDate { get; set; }

        [DataMember]
        public DateTimeOffset ExpirationDate { get; set; }

        [DataMember]
        public bool StaySignedIn { get; set; }

        [DataMember]
        public string Token { get; set; }

        [DataMember]
        public string Scope { get; set; }

        [DataMember]
        public string UserEmail { get; set; }
    }
}
