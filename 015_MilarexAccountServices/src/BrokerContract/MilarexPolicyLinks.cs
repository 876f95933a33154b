// Stand-in for Milarex.AccountServices.MilarexPolicyLinks (the account broker's service contract, a
// licence vendor library that no registry serves; written in this part because the contract carries
// the data contracts of part 028): the policy web pages the broker names for a session.
using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    [DataContract]
    public class MilarexPolicyLinks
    {
        [DataMember]
        public Uri Privacy { get; set; }

        [DataMember]
        public Uri Telemetry { get; set; }
    }
}
