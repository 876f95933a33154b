// Stand-in for Milarex.AccountModel.MilarexAccountApplicationId (the account broker's service
// contract, a licence vendor library that no registry serves; written in this part because the
// contract carries the data contracts of part 028): an application that support cases can be raised
// for.
using System.Runtime.Serialization;
using Milarex.AccountServices;

namespace Milarex.AccountModel
{
    [DataContract]
    public class MilarexAccountApplicationId : IMilarexAccountApplicationId
    {
        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string Category { get; set; }
    }
}
