// Stand-in for Milarex.AccountModel.LicenseSessionUpdatedStruct (the account broker's service
// contract, a licence vendor library that no registry serves; written in this part because the
// contract carries the data contracts of part 028): the payload of a LicenseSessionUpdated event:
// which license session changed and its new details.
using System.Runtime.Serialization;
using Milarex.AccountServices;

namespace Milarex.AccountModel
{
    [DataContract]
    public struct LicenseSessionUpdatedStruct
    {
        [DataMember]
        public int LicenseSessionID { get; set; }

        [DataMember]
        public BrokerLicenseSessionInfo NewLicenseInfo { get; set; }
    }
}
