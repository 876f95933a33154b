using Milarex.Libraries.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Says whether a license is returned right away or after a delay.
    /// </summary>
    public enum LicenseReturnBehavior
    {
        Immediate = 0,
        Delayed = 1,
    }

    /// <summary>
    /// Says whether a missing license session id falls back to other behaviour or is treated as an
    /// error.
    /// </summary>
    public enum LicenseSessionIdNotFoundBehaviour
    {
        Fallback = 0,
        Error = 1,
    }

    /// <summary>
    /// Numeric values may be stored or sent over the wire, so existing members should not be
    /// renumbered.
    /// </summary>
    [Serializable]
    public enum MilarexAccountErrorCode
    {
        NoError = 0,
        InternalError = 1,
        NoFeaturesRequested = 2,
        SessionInvalidated = 3, //Typically from rejoin restart
        NoLicenceReferencingSession = 4,
        NoSuitableReservation = 5, //eg: Requested reservation but none matched
        LicenseSourceNotFound = 6, //from missing parameter for license borrow
       ServerUnavailable = 7,
        ServerTemporarilyUnavailable = 8, // If it's online but flagged to be unavailable
        DuplicateSession = 9,
        NoCurrentTransientLicenses = 10,
        FailedToDeleteSession = 11,

        /// <summary>
        /// These codes describe license state rather than faults in the broker or transport.
        /// </summary>
        NotSignedIn = 12,
        InvalidLicense = 13,
        AllSeatsTaken = 14,
        OutOfMaintenance = 15,
        Expired = 16,
    }

    /// <summary>
    /// Handle to one held license; dispose of it to release the license.
    /// </summary>
    public interface IMilarexAccountLicenseSession : IDisposable
    {
        event Action LicenseUpdated;

        /// <summary>
        /// This event is triggered upon a failed attempt to renew the license from the server.
        /// </summary>
        event Action LicenseRenewFailed;

        /// <summary>
        /// This event is triggered when a user license has been suspended by the server.
        /// </summary>
        event Action LicenseSuspended;

        /// <summary>
        /// This event is triggered when a suspended user license has been resumed by the server.
        /// </summary>
        event Action LicenseResumed;

        /// <summary>
        /// This event is triggered when a user license is no longer valid.
        /// </summary>
        event Action LicenseInvalid;

        /// <summary>
        /// This event is triggered when a user license has been revoked from the server.
        /// </summary>
        event Action LicenseRevoked;

        /// <summary>
        /// This event is triggered when a user license has passed its expiry date.
        /// </summary>
        event Action LicenseExpired;

        string LicenseType { get; }

        string LicenseHostName { get; }

        string LicenseHostType { get; }

        /// <summary>
        /// This is the serialised license string of the current license.
        /// </summary>
        string LicenseString { get; }

        /// <summary>
        /// Null means no expiry date is known.
        /// </summary>
        DateTimeOffset? ExpirationDate { get; }

        /// <summary>
        /// Null under the same conditions as ExpirationDate.
        /// </summary>
        TimeSpan? TimeTillExpiry { get; }

        TimeSpan? UserInactivityTimeout { get; }

        IReadOnlyList<MilarexAccountProductLicenseInfo> ProductLicenses { get; }

        /// <summary>
        /// Represents whether a concurrent license has been suspended by server policy and
        /// is awaiting approval before it can be used again.
        /// </summary>
        bool IsSuspended { get; }

        /// <summary>
        /// Is 0 if you are not holding a concurrent license
        /// </summary>
        int LicenseSessionId { get; }

        void Disconnect();

        /// <summary>
        /// Swaps the held license and reports success or failure through the return value.
        /// </summary>
        Task<MilarexAccountReturnValue<bool>> HotswapLicense();
    }

    /// <summary>
    /// Licensing state and operations for the signed-in account.
    /// </summary>
    public interface IMilarexAccountLicensing : INotifyPropertyChanged
    {
        List<MilarexAccountLicenseEntitlementInfo> Entitlements { get; }

        List<LicenseSource> LicenseSources { get; }

        List<BorrowedLicense> BorrowedLicenses { get; }

        List<ProductLicense> SavedProductLicenseSelections { get; set; }

        /// <summary>
        /// Contains the server's list of session rules.
        /// Will be null if the server does not provide session rules.
        /// </summary>
        MilarexAccountLicenseSessionRules SessionRules { get; }

        /// <summary>
        /// Holds current transient license selections in the session manager until a url is used to license a family.
        /// </summary>
        List<ProductLicense> CurrentTransientLicenses { get; }

        /// <param name="licenseCreationParams">Illustrative of differences in behaviour between named, floating and legacy hardware licenses</param>
        Task<MilarexAccountReturnValue<IMilarexAccountLicenseSession>> GetLicenseForProduct(MilarexAccountProductInfo targetProduct,
            LicenseCreationParams licenseCreationParams = null);

        /// <summary>
        /// Asks for a dongle license source to be released before the device is removed.
        /// </summary>
        Task<MilarexAccountReturnValue<bool>> SafelyEjectDongle(LicenseSource dongle);

        /// <summary>
        /// Takes a license source offline until the given expiry date.
        /// </summary>
        Task<MilarexAccountReturnValue<bool>> GoOffline(DateTimeOffset expiryDate, LicenseSource licenseSource);

        Task<MilarexAccountReturnValue<bool>> BorrowLicense(BorrowLicenseParams borrowLicenseParams);

        /// <summary>
        /// Overload that takes only the license session id; a second overload takes a parameters
        /// object.
        /// </summary>
        Task<MilarexAccountReturnValue<bool>> ReturnBorrowedLicense(string licenseSessionId);

        Task<MilarexAccountReturnValue<bool>> ReturnBorrowedLicense(ReturnBorrowedLicenseParameters parameters);

        /// <summary>
        /// Takes the license as the raw bytes of a zip file.
        /// </summary>
        Task<MilarexAccountReturnValue<bool>> ImportBorrowedLicense(byte[] licenseFileZip);

        Task<MilarexAccountReturnValue<bool>> ExportBorrowedLicense(string fileName);

        Task<bool> HasBorrowedApplicationId(string applicationId);

        Task<bool> RefreshBorrowedLicenses();

        /// <summary>
        /// Count defaults to one seat.
        /// </summary>
        Task<bool> LicenseSourceHasSpaceAvailable(string licenseSourceID, uint count = 1);

        /// <summary>
        /// Still callable; GetAllEntitlements is the replacement.
        /// </summary>
        [Obsolete("Use GetAllEntitlements")]
        Task<bool> RefreshEntitlements();

        Task<List<MilarexAccountLicenseEntitlementInfo>> GetAllEntitlements(GetAllEntitlementsParameters parameters);

        /// <summary>
        /// Updates the saved product license selections
        /// </summary>
        Task UpdateSavedProductLicenseSelections(UpdateSavedProductLicenseSelectionsParameters parameters);

        /// <summary>
        /// Checks whether a license session is still valid and gives the reason if it has ended.
        /// </summary>
        Task<MilarexAccountLicenseEndReason> HeartbeatLicenseCheck(int licenseSession);
    }
}
