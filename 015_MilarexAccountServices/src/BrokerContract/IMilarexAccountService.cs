// Stand-in for Milarex.AccountModel.IMilarexAccountService (the account broker's service contract,
// a licence vendor library that no registry serves; written in this part because the contract
// carries the data contracts of part 028): the operations a process calls on the account broker
// over the broker's WCF channel; only the broker process implements it.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Milarex.AccountServices;
using Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces;
using Milarex.Libraries.Notification;

namespace Milarex.AccountModel
{
    /// <summary>
    /// The callback contract makes this a duplex contract, so it needs a binding that supports
    /// callbacks. Each client must also supply an implementation of the callback interface when it
    /// opens the channel, and the service calls back to it through that implementation.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IMilarexAccountServiceCallbackInterface))]
    public interface IMilarexAccountService
    {
        /// <summary>
        /// Only members marked OperationContract are exposed over the channel, and every member of
        /// this interface carries the attribute.
        /// </summary>
        [OperationContract]
        bool ValidateServiceConnection();

        [OperationContract]
        bool IsMilarexAccountServerAvailable();

        [OperationContract]
        bool GetIsUsingDefaultServer();

        [OperationContract]
        string GetProxyInformation();

        /// <summary>
        /// The server time is a DateTimeOffset, so its offset travels with it and the client does
        /// not receive a bare local or UTC time.
        /// </summary>
        [OperationContract]
        DateTimeOffset GetServerTime();

        /// <returns>The ID of the broker session, or null when no session was created.</returns>
        [OperationContract]
        int? ConnectSession(int processId, SessionConnectionParams connectionParams);

        /// <summary>
        /// Operations name the caller by a process ID and, where needed, a session ID, passed as
        /// plain ints on every call. The session ID is the one ConnectSession returned, and nothing
        /// ties it to the channel itself.
        /// </summary>
        [OperationContract]
        void DisconnectSession(int processId, int sessionId);

        [OperationContract]
        void DisconnectAllSessionsForProcess(int processId);

        [OperationContract]
        void ReconnectSessionsForProcess(int processId);

        [OperationContract]
        void RequestCloseSessionOnDisconnect(int processId, int sessionId);

        [OperationContract]
        bool GetSessionFaulted(int processId, int sessionId);

        [OperationContract]
        string GetMilarexAccountUserName(int processId, int sessionId);

        [OperationContract]
        string GetLastMilarexAccountUserName();

        [OperationContract]
        void UpdateCultureCode(int processId, int sessionId, string cultureCode);

        [OperationContract]
        void UpdateParentWindow(int processId, int sessionId, IntPtr parentWindow);

        [OperationContract]
        MilarexAccountReturnValue<BrokerLicenseSessionInfo> GetLicenseForProduct(int processId, int sessionId,
            MilarexAccountProductInfo productInfo, LicenseCreationParams licenseCreationParams);

        [OperationContract]
        void ReleaseLicense(int processId, int licenseSessionId);

        [OperationContract]
        MilarexAccountReturnValue<bool> HotswapLicense(int processId, int webSessionId, int licenseSessionId);

        /// <summary>
        /// Unlike its neighbours, this takes an account session ID and a license session ID, with
        /// no process ID.
        /// </summary>
        [OperationContract]
        MilarexAccountLicenseEndReason HeartbeatLicenseCheck(int milarexAccountSessionId, int licenseSessionId);

        [OperationContract]
        MilarexAccountLicenseSessionRules GetSessionRules(int processId, int sessionId);

        /// <summary>
        /// The dongle is a LicenseSource, the same type GetAvailableLicenseSources returns, so a
        /// caller can pass back a source it read there.
        /// </summary>
        [OperationContract]
        MilarexAccountReturnValue<bool> SafelyEjectDongle(int processId, int webSessionId, LicenseSource dongle);

        /// <summary>
        /// The expiry is a DateTimeOffset, so the offset the caller chose is kept.
        /// </summary>
        [OperationContract]
        MilarexAccountReturnValue<bool> GoOffline(int processId, int webSessionId, DateTimeOffset expiryDate, LicenseSource licenseSource);

        [OperationContract]
        MilarexAccountReturnValue<bool> BorrowLicense(int processId, int sessionId, BorrowLicenseParams borrowLicenseParams);

        /// <summary>
        /// Here the license session ID is a string, while ReleaseLicense, HotswapLicense and
        /// HeartbeatLicenseCheck take it as an int.
        /// </summary>
        [OperationContract]
        MilarexAccountReturnValue<bool> ReturnBorrowedLicense(int processId, int sessionId, string licenseSessionId);

        /// <summary>
        /// A contract cannot hold two operations with the same name, so each overload gets its own
        /// Name. Other clients see it under that name, while the original signature keeps the
        /// method name.
        /// </summary>
        [OperationContract(Name = "ReturnBorrowedLicenseWithParameters")]
        MilarexAccountReturnValue<bool> ReturnBorrowedLicense(int processId, int sessionId, ReturnBorrowedLicenseParameters parameters);

        /// <summary>
        /// The license file travels inside the message as a byte array, so its size is bounded by
        /// the binding's message size and array length quotas.
        /// </summary>
        [OperationContract]
        MilarexAccountReturnValue<bool> ImportBorrowedLicense(int processId, int sessionId, byte[] licenseFileZip);

        [OperationContract]
        MilarexAccountReturnValue<bool> ExportBorrowedLicense(int processId, int sessionId, string fileName);

        [OperationContract]
        bool HasBorrowedApplicationId(int processId, int sessionId, string applicationId);

        [OperationContract]
        void RefreshBorrowedLicenses(int processId, int sessionId);

        [OperationContract]
        List<BorrowedLicense> GetBorrowedLicenses(int processId, int sessionId);

        [OperationContract]
        List<LicenseSource> GetAvailableLicenseSources(int processId, int sessionId);

        /// <summary>
        /// The count is unsigned, so a negative count cannot be sent.
        /// </summary>
        [OperationContract]
        bool LicenseSourceHasSpaceAvailable(int processId, string licenseSourceId, uint count);

        [OperationContract]
        List<MilarexAccountGroupInfo> GetGroups(int processId, int sessionId, bool forceRefresh);

        /// <summary>
        /// The overload that takes a parameters object is exposed as GetGroupsWithParameters, and
        /// the bool version keeps the name GetGroups. The same pattern gives every later overload
        /// pair its own names.
        /// </summary>
        [OperationContract(Name = "GetGroupsWithParameters")]
        List<MilarexAccountGroupInfo> GetGroups(int processId, int sessionId, GetGroupsParameters parameters);

        [OperationContract]
        List<MilarexAccountLicenseEntitlementInfo> GetAllEntitlements(int processId, int sessionId, bool forceRefresh);

        [OperationContract(Name = "GetAllEntitlementsWithParameters")]
        List<MilarexAccountLicenseEntitlementInfo> GetAllEntitlements(int processId, int sessionId, GetAllEntitlementsParameters parameters);

        [OperationContract]
        List<ProductLicense> GetSavedProductLicenseSelections(int processId, int sessionId);

        [OperationContract]
        void SetSavedProductLicenseSelections(int processId, int sessionId, List<ProductLicense> selections);

        [OperationContract]
        void UpdateSavedProductLicenseSelections(int processId, int sessionId, UpdateSavedProductLicenseSelectionsParameters parameters);

        [OperationContract]
        List<ProductLicense> GetCurrentTransientLicenses(int processId, int sessionId);

        [OperationContract]
        BrokerSupportInfo CreateSupportCase(int processId, int sessionId, CreateSupportCaseParameters parameters);

        [OperationContract]
        BrokerSupportInfo GetSupportCase(int processId, int sessionId, string caseId);

        [OperationContract(Name = "GetSupportCaseWithParameters")]
        BrokerSupportInfo GetSupportCase(int processId, int sessionId, GetSupportCaseParameters parameters);

        /// <summary>
        /// The date filter is nullable, so a call can leave it out rather than passing some
        /// placeholder date.
        /// </summary>
        [OperationContract]
        List<BrokerSupportInfo> GetSupportCases(int processId, int sessionId, bool openCasesOnly, DateTimeOffset? casesSinceDateOnly);

        [OperationContract(Name = "GetSupportCasesWithParameters")]
        List<BrokerSupportInfo> GetSupportCases(int processId, int sessionId, GetSupportCasesParameters parameters);

        [OperationContract]
        bool AttachFile(int processId, int sessionId, AttachFileParameters parameters);

        [OperationContract]
        bool CreateSupportCaseFileMessage(int processId, int sessionId, string caseId, string fileName);

        [OperationContract]
        List<MilarexAccountApplicationId> GetSupportApplications(int processId, int sessionId, GetSupportApplicationsParameters parameters);

        [OperationContract]
        string GetMilarexAccountBrokerLicenseFolder();

        [OperationContract]
        string GetMilarexAccountBrokerLocalFolder();

        [OperationContract]
        string GetMilarexAccountBrokerRoamingFolder();

        [OperationContract]
        List<BrokerDownloadChannelInfo> GetDownloadChannels(int processId, int sessionId);

        [OperationContract(Name = "GetDownloadChannelsWithParameters")]
        List<BrokerDownloadChannelInfo> GetDownloadChannels(int processId, int sessionId, GetDownloadChannelsParameters parameters);

        /// <summary>
        /// The list is declared with the base download type. A BrokerDownloadInfoFull inside it
        /// still deserializes because the base class lists it as a known type.
        /// </summary>
        [OperationContract]
        List<BrokerDownloadInfo> GetDownloadsFromChannel(int processId, int sessionId, string downloadsUri);

        [OperationContract(Name = "GetDownloadsFromChannelWithParameters")]
        List<BrokerDownloadInfo> GetDownloadsFromChannel(int processId, int sessionId, GetDownloadsFromChannelParameters parameters);

        [OperationContract]
        List<BrokerDownloadInfo> GetDownloadsForUser(int processId, int sessionId);

        [OperationContract(Name = "GetDownloadsForUserWithParameters")]
        List<BrokerDownloadInfo> GetDownloadsForUser(int processId, int sessionId, GetDownloadsForUserParameters parameters);

        /// <summary>
        /// The declared return type is already the full type, so this result does not depend on the
        /// known-type list.
        /// </summary>
        [OperationContract]
        BrokerDownloadInfoFull GetFullDownloadInfoFromDownload(int processId, int sessionId, string downloadUri);

        [OperationContract(Name = "GetFullDownloadInfoFromDownloadWithParameters")]
        BrokerDownloadInfoFull GetFullDownloadInfoFromDownload(int processId, int sessionId, GetFullDownloadInfoFromDownloadParameters parameters);

        [OperationContract]
        BrokerDownloadRules GetDownloadRules(int processId, int sessionId);

        [OperationContract(Name = "GetDownloadRulesWithParameters")]
        BrokerDownloadRules GetDownloadRules(int processId, int sessionId, GetDownloadRulesParameters parameters);

        [OperationContract]
        string GetRedirectDownloadUri(int processId, int sessionId, string downloadUri);

        [OperationContract(Name = "GetRedirectDownloadUriWithParameters")]
        string GetRedirectDownloadUri(int processId, int sessionId, GetRedirectDownloadUriParameters parameters);

        [OperationContract]
        List<BrokerGenericService> GetGenericServices(int processId, int sessionId);

        [OperationContract(Name = "GetGenericServicesWithParameters")]
        List<BrokerGenericService> GetGenericServices(int processId, int sessionId, GetServicesParameters parameters);

        /// <summary>
        /// The requested duration is a TimeSpan and goes to the service as a value, leaving the
        /// caller no say over the token beyond that request.
        /// </summary>
        [OperationContract]
        BrokerGenericServiceToken GetGenericServiceToken(int processId, int sessionId, string serviceName, TimeSpan requestedDuration);

        [OperationContract(Name = "GetGenericServiceTokenWithParameters")]
        BrokerGenericServiceToken GetGenericServiceToken(int processId, int sessionId, GetServiceTokenParameters parameters);

        [OperationContract]
        MilarexAccountLinks GetMilarexAccountLinks(int processId, int sessionId);

        [OperationContract]
        MilarexPolicyLinks GetMilarexPolicyLinks(int processId, int sessionId);

        [OperationContract]
        void StartWorkbenchSession(int processId);

        [OperationContract]
        IReadOnlyList<int> GetWorkbenchProcessIds();

        /// <summary>
        /// These workbench operations take a workbench session ID rather than the process and
        /// session pair used above. Their application arguments and results are typed as
        /// interfaces, which the serializer can only handle when the concrete classes are made
        /// known to it.
        /// </summary>
        [OperationContract]
        IMilarexAccountWorkbenchRemoteApplicationInstance GetActiveApplication(int workbenchSessionId);

        [OperationContract]
        void SetActiveApplication(int workbenchSessionId, IMilarexAccountWorkbenchRemoteApplicationInstance application);

        [OperationContract]
        List<IMilarexAccountWorkbenchRemoteApplicationInstance> GetRunningApplications(int workbenchSessionId);

        /// <summary>
        /// The list is read-only on the caller's side only; the service receives its own
        /// deserialized copy.
        /// </summary>
        [OperationContract]
        void SetRunningApplications(int workbenchSessionId, IReadOnlyList<IMilarexAccountWorkbenchRemoteApplicationInstance> applications);

        /// <summary>
        /// The message context is also typed as an interface, so the same known-type rule applies
        /// to whatever object the caller passes.
        /// </summary>
        [OperationContract]
        void SendMessageToSession(int workbenchSessionId, string message, IMessageContext context);
    }
}
