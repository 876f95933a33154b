// Stand-in for Milarex.AccountModel.IMilarexAccountServiceCallbackInterface (the account broker's
// service contract, a licence vendor library that no registry serves; written in this part because
// the contract carries the data contracts of part 028): the callbacks the broker makes on a
// connected process.
using System.ServiceModel;

namespace Milarex.AccountModel
{
    public interface IMilarexAccountServiceCallbackInterface
    {
        [OperationContract]
        bool ValidateCallbackConnection();

        [OperationContract]
        int GetAPIVersion();

        /// <summary>
        /// The payload's type depends on the event type: a bool, a license session or broker
        /// session ID, a <see cref="LicenseSessionUpdatedStruct"/> or a <see cref="NotifyMessageInformation"/>.
        /// </summary>
        [OperationContract]
        void NotifyEvent(ServiceCallbackEventType type, object eventArgs);
    }
}
