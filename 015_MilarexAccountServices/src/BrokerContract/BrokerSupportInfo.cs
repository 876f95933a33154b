// Stand-in for Milarex.AccountModel.BrokerSupportInfo (the account broker's service contract, a
// licence vendor library that no registry serves; written in this part because the contract carries
// the data contracts of part 028): a support case, as the broker sends it.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Milarex.AccountServices;

namespace Milarex.AccountModel
{
    [DataContract]
    public class BrokerSupportInfo
    {
        [DataMember]
        public string SupportCaseID { get; set; }

        [DataMember]
        public string SupportSubject { get; set; }

        [DataMember]
        public string SupportUserID { get; set; }

        [DataMember]
        public string SupportStatus { get; set; }

        [DataMember]
        public string SupportSalesForceCaseNumber { get; set; }

        [DataMember]
        public DateTimeOffset? CreatedTime { get; set; }

        [DataMember]
        public string WorkbenchAppName { get; set; }

        [DataMember]
        public string SupportCategory { get; set; }

        [DataMember]
        public string SupportDescription { get; set; }

        [DataMember]
        public List<MilarexSupportCaseMessage> Messages { get; set; }

        [DataMember]
        public List<MilarexSupportCaseAttachment> Attachments { get; set; }
    }
}
