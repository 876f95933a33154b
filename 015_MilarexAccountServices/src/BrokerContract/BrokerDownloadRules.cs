// Stand-in for Milarex.AccountModel.BrokerDownloadRules (the account broker's service contract, a
// licence vendor library that no registry serves; written in this part because the contract carries
// the data contracts of part 028): the download rules of the signed-in account, as the broker sends
// them.
using System.Runtime.Serialization;

namespace Milarex.AccountModel
{
    [DataContract]
    public class BrokerDownloadRules
    {
        [DataMember]
        public bool DownloadsEnable { get; set; }

        [DataMember]
        public bool DownloadSpecialBuilds { get; set; }
    }
}
