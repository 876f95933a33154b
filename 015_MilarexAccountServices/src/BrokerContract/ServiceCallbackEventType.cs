// Stand-in for Milarex.AccountModel.ServiceCallbackEventType (the account broker's service
// contract, a licence vendor library that no registry serves; written in this part because the
// contract carries the data contracts of part 028): the kinds of event the broker reports to a
// connected process through NotifyEvent.
namespace Milarex.AccountModel
{
    public enum ServiceCallbackEventType
    {
        ServerAvailable,
        LicenseSourcesUpdated,
        BorrowedLicensesUpdated,
        SavedSelectionsChanged,
        CurrentTransientLicensesUpdated,
        LicenseSessionUpdated,
        LicenseSessionRenewFailed,
        LicenseSessionSuspended,
        LicenseSessionResumed,
        LicenseSessionExpired,
        LicenseSessionRevoked,
        LicenseSessionInvalid,
        EntitlementsUpdated,
        SessionFaulted,
        TargetSessionWithMonikerMessage,
    }
}
