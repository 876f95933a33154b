// Stand-in for Milarex.AccountModel.BrokerDownloadInfo (the account broker's service contract, a
// licence vendor library that no registry serves; written in this part because the contract carries
// the data contracts of part 028): one download offered to the account, as the broker sends it.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Milarex.AccountServices;

namespace Milarex.AccountModel
{
    [DataContract]
    [KnownType(typeof(BrokerDownloadInfoFull))]
    public class BrokerDownloadInfo
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string GlobalId { get; set; }

        [DataMember]
        public List<string> ApplicationIds { get; set; }

        [DataMember]
        public string IconUri { get; set; }

        [DataMember]
        public string ForBuildId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ProductFamily { get; set; }

        [DataMember]
        public string DevelopmentStream { get; set; }

        [DataMember]
        public string VersionNumber { get; set; }

        [DataMember]
        public string VersionName { get; set; }

        [DataMember]
        public string BuildId { get; set; }

        [DataMember]
        public string BuildName { get; set; }

        [DataMember]
        public string ReleaseLevel { get; set; }

        [DataMember]
        public bool IsAddOn { get; set; }

        [DataMember]
        public bool IsSingleInstallOnly { get; set; }

        [DataMember]
        public bool IsToxic { get; set; }

        [DataMember]
        public bool CanAutoInstall { get; set; }

        [DataMember]
        public string Uri { get; set; }

        [DataMember]
        public Dictionary<string, List<IMilarexDownloadDependency>> Dependencies { get; set; }

        [DataMember]
        public DateTime Maintenance { get; set; }

        [DataMember]
        public DateTime LastModifiedTime { get; set; }

        [DataMember]
        public DateTime Created { get; set; }
    }
}
