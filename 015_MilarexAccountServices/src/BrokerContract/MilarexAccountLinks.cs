// Stand-in for Milarex.AccountServices.MilarexAccountLinks (the account broker's service contract,
// a licence vendor library that no registry serves; written in this part because the contract
// carries the data contracts of part 028): the account web pages the broker names for a session.
using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    [DataContract]
    public class MilarexAccountLinks
    {
        [DataMember]
        public Uri Login { get; set; }

        [DataMember]
        public Uri Register { get; set; }
    }
}
