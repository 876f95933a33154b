// Stand-in for Milarex.AccountServices.BrokerLicenseSessionInfo (the account broker's service
// contract, a licence vendor library that no registry serves; written in this part because the
// contract carries the data contracts of part 028): a license session the broker granted, as it
// sends it.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    [DataContract]
    public class BrokerLicenseSessionInfo
    {
        [DataMember]
        public int LicenseSessionID { get; set; }

        [DataMember]
        public string LicenseType { get; set; }

        [DataMember]
        public string LicenseHostName { get; set; }

        [DataMember]
        public string LicenseHostType { get; set; }

        [DataMember]
        public string LicenseString { get; set; }

        [DataMember]
        public DateTimeOffset? ExpirationDate { get; set; }

        [DataMember]
        public TimeSpan? UserInactivityTimeout { get; set; }

        [DataMember]
        public List<MilarexAccountProductLicenseInfo> ProductLicenses { get; set; }
    }
}
