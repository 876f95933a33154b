// Stand-in for Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces.BrokerGenericEndpoint
// (the account broker's data contracts, a licence vendor library not served by any registry): one
// named web endpoint of a generic service, as the broker sends it.
using System.Runtime.Serialization;

namespace Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces
{
    [DataContract]
    public class BrokerGenericEndpoint
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The endpoint address, relative or absolute.
        /// </summary>
        [DataMember]
        public string Url { get; set; }
    }
}
