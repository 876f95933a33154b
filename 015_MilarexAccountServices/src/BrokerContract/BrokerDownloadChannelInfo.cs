// Stand-in for Milarex.AccountModel.BrokerDownloadChannelInfo (the account broker's service
// contract, a licence vendor library that no registry serves; written in this part because the
// contract carries the data contracts of part 028): a download channel, as the broker sends it.
using System.Runtime.Serialization;

namespace Milarex.AccountModel
{
    [DataContract]
    public class BrokerDownloadChannelInfo
    {
        [DataMember]
        public string DownloadsUri { get; set; }

        [DataMember]
        public string DownloadsListUri { get; set; }
    }
}
