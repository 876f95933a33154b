// Stand-in for Milarex.AccountModel.BrokerDownloadInfoFull (the account broker's service contract,
// a licence vendor library that no registry serves; written in this part because the contract
// carries the data contracts of part 028): one download with its file, install script and
// compatibility checker details, as the broker sends it.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Milarex.AccountServices;

namespace Milarex.AccountModel
{
    [DataContract]
    public class BrokerDownloadInfoFull : BrokerDownloadInfo
    {
        [DataMember]
        public bool IsUserSpecificDownload { get; set; }

        [DataMember]
        public List<IMilarexDownloadDescription> Description { get; set; }

        [DataMember]
        public string JoseManifest { get; set; }

        [DataMember]
        public string DownloadAccessUri { get; set; }

        [DataMember]
        public string DownloadFileMd5 { get; set; }

        [DataMember]
        public string DownloadFileSha512 { get; set; }

        [DataMember]
        public int DownloadSizeInBytes { get; set; }

        [DataMember]
        public string InstallScriptAccessUri { get; set; }

        [DataMember]
        public string InstallScriptMd5 { get; set; }

        [DataMember]
        public string InstallScriptSha512 { get; set; }

        [DataMember]
        public int? InstallScriptSizeInBytes { get; set; }

        [DataMember]
        public string CompatibilityCheckerAccessUri { get; set; }

        [DataMember]
        public int? CompatibilityCheckerSizeInBytes { get; set; }

        [DataMember]
        public string CompatibilityCheckerSha512 { get; set; }
    }
}
