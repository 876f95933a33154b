// Stand-in for Milarex.AccountModel.NotifyMessageInformation (the account broker's service
// contract, a licence vendor library that no registry serves; written in this part because the
// contract carries the data contracts of part 028): a message the broker forwards to a workbench
// session, with its context.
using System.Runtime.Serialization;
using Milarex.Libraries.Notification;

namespace Milarex.AccountModel
{
    [DataContract]
    public class NotifyMessageInformation
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public IMessageContext Context { get; set; }
    }
}
