/*
 * Gives one account session, identified by the id passed to the constructor, a single object that
 * forwards its calls to MilarexAccountServiceConnector along with that id. The same instance
 * serves as the licensing, support, download, web link, workbench session manager and generic
 * services views, because those accessor properties return this. Many synchronous properties block
 * on the connector's tasks; the license getters log and return null on an exception, and IsFaulted
 * returns true instead. The Notify methods raise PropertyChanged with a property name so listeners
 * re-read that property, and the read queries the connector again. Web links are fetched on first
 * use and cached under their own locks, and disposal unhooks the workbench handler before
 * disconnecting.
 */
using Milarex.Libraries.Logging;
using Milarex.Libraries.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;


namespace Milarex.AccountServices
{
    using Object = System.Object;

    /// <summary>
    /// This represents a session on a TelroTec library.
    /// </summary>
    [SuppressMessage("Maintainability", "S1144:Remove unused private fields and nested classes", Justification = "Used in unit tests.")]
    internal class MilarexAccountSession
        : BrokerDisposableBase,
          IMilarexAccountSession,
          IMilarexAccountLicensing,
          IMilarexAccountSupport,
          IMilarexAccountDownloadService,
          IMilarexAccountWebLinks,
          IMilarexAccountWorkbenchSessionManager,
          IMilarexGenericServices
    {

        /// <summary>
        /// id returned by the service to determine this sessions validity.
        /// </summary>
        readonly int _sessionID;
        /// <summary>
        /// Receives the failures that getters and background tasks catch, so callers see null,
        /// false or a completed task rather than an exception.
        /// </summary>
        private readonly ILogger _log;

        /// <summary>
        /// Two separate locks, so a slow fetch of account links does not hold up a reader of policy
        /// links, and the reverse.
        /// </summary>
        private readonly object _linksMutex = new Object();
        private readonly object _policyLinksMutex = new Object();
        /// <summary>
        /// Cached results of the link fetches. Null means the links have not been fetched yet or
        /// the last fetch failed, so the next read tries again.
        /// </summary>
        private MilarexAccountLinks _links;
        private MilarexPolicyLinks _policyLinks;

        /// <summary>
        /// Initializes a new instance of the <see cref="MilarexAccountSession"/> class.
        /// </summary>
        /// <param name="serviceConnector">
        /// The broker connector object that was used to start this session.
        /// </param>
        /// <param name="sessionID">
        /// The id of this session as determined by the service.
        /// </param>
        public MilarexAccountSession(MilarexAccountServiceConnector serviceConnector, int sessionID, ILogger log)
        {
            // Every call the session makes to the service goes through this connector, together
            // with _sessionID.
            ServiceConnector = serviceConnector;
            _sessionID = sessionID;
            _log = log;
        }

        //! <summary>
        ///  Public access to the underlying connection to check if the account server is available
        /// </summary>
        public bool ServerAvailable
        {
            get
            {
                // Not cached here; each read asks the connector for its current state.
                return ServiceConnector.ServerAvailable;
            }
        }

        /// <summary>
        /// Read straight from the connector on each access, like ServerAvailable.
        /// </summary>
        public bool IsUsingDefaultServer => ServiceConnector.IsUsingDefaultServer;

        /// <inheritdoc />
        public int SessionID
        {
            get
            {
                return _sessionID;
            }
        }

        /// <summary>
        ///  Get the UTC time on the server
        /// </summary>
        public DateTimeOffset ServerTime
        {
            get
            {
                // Each read asks the connector again, so two reads can return different times.
                return ServiceConnector.GetServerTime();
            }
        }

        /// <inheritdoc />
        public string MilarexAccountUserName
        {
            get
            {
                try
                {
                    // .Result blocks the calling thread until the connector's task finishes; a
                    // fault surfaces as an exception that the catch below turns into a null
                    // return.
                    string userName = ServiceConnector.GetMilarexAccountUserName(_sessionID).Result;
                    return userName;
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Failed to retrieve Milarex Account username for broker session {_sessionID}");
                    // Null tells the caller the name could not be obtained, in place of an
                    // exception.
                    return null;
                }
            }
        }

        /// <inheritdoc />
        public string LastMilarexAccountUserName
        {
            get
            {
                try
                {
                    // The connector call takes no session id, unlike the current username above.
                    string userName = ServiceConnector.GetLastMilarexAccountUserName().Result;
                    return userName;
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Failed to retrieve last Milarex Account username for broker session {_sessionID}");
                    return null;
                }
            }
        }

        public List<MilarexAccountGroupInfo> GroupMemberships
        {
            get
            {
                // Blocks on GetGroups. GetGroups yields a null list when the connector throws
                // while creating its task, and this getter has no catch for a task that faults.
                return GetGroups(new GetGroupsParameters()).Result;
            }
        }

        /// <inheritdoc />
        public string ProxyInformation => ServiceConnector.ProxyInformation;

        public bool IsFaulted
        {
            get
            {
                try
                {
                    // Blocks until the connector reports whether this session id is faulted.
                    return ServiceConnector.GetSessionFaulted(_sessionID).Result;
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Exception when attempting to retrieve \"IsFaulted\" for session {_sessionID}");
                    // A session whose state cannot be read is reported as faulted.
                    return true;
                }
            }
        }

        /// <summary>
        /// Set once in the constructor and never replaced.
        /// </summary>
        private MilarexAccountServiceConnector ServiceConnector { get; }

        /// <inheritdoc/>
        public IMilarexAccountLicensing Licensing { get => this; }

        /// <inheritdoc/>
        public IMilarexAccountSupport Support => this;

        /// <inheritdoc/>
        public IMilarexAccountDownloadService DownloadService => this;

        /// <inheritdoc/>
        public IMilarexAccountWebLinks WebLinks => this;

        /// <inheritdoc/>
        public IMilarexAccountWorkbenchSessionManager WorkbenchSessionManager => this;

        /// <inheritdoc/>
        public IMilarexGenericServices GenericServices => this;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional call lets this run with no subscribers. Handlers run
            // synchronously on whichever thread called the Notify method.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <inheritdoc />
        public Task Disconnect()
        {
            // Runs the blocking disconnect inside a task. Because DisconnectInternal catches
            // everything, the returned task does not fault even when disconnection fails.
            return Task.Factory.StartNew(() => DisconnectInternal());
        }

        protected override void DisposeManagedResources()
        {
            // The handler is removed first, so the connector's local workbench session no longer
            // calls back into this object after disposal.
            if (ServiceConnector.LocalWorkbenchSession != null)
            {
                ServiceConnector.LocalWorkbenchSession.PropertyChanged -= WorkbenchSessionPropertyChanged;
            }

            // Disposal disconnects synchronously and blocks until the connector's disconnect task
            // finishes or fails.
            DisconnectInternal();
        }

        private void DisconnectInternal()
        {
            try
            {
                // Wait blocks; any failure is logged as critical and not rethrown, so Disconnect
                // and Dispose both complete normally.
                ServiceConnector.DisconnectSessionAsync(_sessionID).Wait();
            }
            catch (Exception e)
            {
                _log.Critical(e, "Exception on call to DisconnectSessionAsync with session ID {0}", _sessionID);
            }
        }
        /// <inheritdoc />
        public void RequestCloseSessionOnDisconnect()
        {
            try
            {
                // Blocks on the connector's request. An exception is logged and swallowed, so the
                // caller gets no sign of failure.
                ServiceConnector.RequestCloseSessionOnDisconnect(_sessionID).Wait();
            }
            catch (Exception e)
            {
                _log.Critical(e, "Exception on call to DisconnectSessionAsync with session ID {0}", _sessionID);
            }
        }

        /// <summary>
        /// The true flag makes every call a compile error; GetGroups replaces it.
        /// </summary>
        [Obsolete("Use GetGroups", true)]
        public Task<bool> RefreshGroupMemberships()
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // The group list is discarded. The task's bool only says whether the call
                    // completed without an exception.
                    ServiceConnector.GetGroups(_sessionID, true).ResultWithExceptionRethrowing();

                    return true;
                }
                catch (Exception e)
                {
                    _log.Error(e, "Exception when attempting to update group memberships");
                    return false;
                }
            });
        }

        public Task<List<MilarexAccountGroupInfo>> GetGroups(GetGroupsParameters parameters)
        {
            try
            {
                // The try covers only exceptions thrown while the connector creates the task. A
                // fault inside the returned task reaches whoever awaits or reads it.
                return ServiceConnector.GetGroups(_sessionID, parameters);
            }
            catch (Exception e)
            {
                _log.Error(e, "Exception when attempting to retrieve group memberships");
                // A completed task whose result is a null list stands for failure.
                return Task.FromResult<List<MilarexAccountGroupInfo>>(null);
            }
        }

        public Task UpdateCultureCode(string cultureCode)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Wrapped in a started task so the caller does not block. Failures are logged
                    // and the task still completes normally.
                    ServiceConnector.UpdateCultureCode(_sessionID, cultureCode).WaitWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Exception when attempting to update culture code for session {_sessionID}");
                }
            });
        }

        public Task UpdateParentWindow(IntPtr parentWindow)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Same pattern as UpdateCultureCode: the call is non-blocking for the caller
                    // and any error is only logged.
                    ServiceConnector.UpdateParentWindow(_sessionID, parentWindow).WaitWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Exception when attempting to update parent window for session {_sessionID}");
                }
            });
        }

        // All the properties available in the session
        public List<MilarexAccountLicenseEntitlementInfo> Entitlements
        {
            get
            {
                // Blocks on GetAllEntitlements, which yields null when the connector fails, so
                // this property can be null.
                return GetAllEntitlements(new GetAllEntitlementsParameters()).Result;
            }
        }

        public List<LicenseSource> LicenseSources
        {
            get
            {
                try
                {
                    // Any exception from the blocking read is caught here, logged, and turned into
                    // a null list.
                    return ServiceConnector.GetAvailableLicenseSources(_sessionID).ResultWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, "Failed to retrieve entitlements for broker session {0}", _sessionID);
                    return null;
                }
            }
        }

        public List<BorrowedLicense> BorrowedLicenses
        {
            get
            {
                try
                {
                    // Same pattern as LicenseSources: a blocking read, with null on failure.
                    return ServiceConnector.GetBorrowedLicenses(_sessionID).ResultWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, "Failed to borrowed licenses for broker session {0}", _sessionID);
                    return null;
                }
            }
        }

        public List<ProductLicense> SavedProductLicenseSelections
        {
            get
            {
                try
                {
                    // Blocking read; on failure the error is logged and the getter returns null.
                    return ServiceConnector.GetSavedProductLicenseSelections(_sessionID).ResultWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, "Failed to retrieve saved product license selections for broker session {0}", _sessionID);
                    return null;
                }
            }
            // The setter has no catch, so a failure to save propagates to the caller, unlike the
            // getter.
            set => ServiceConnector.SetSavedProductLicenseSelections(_sessionID, value).WaitWithExceptionRethrowing();
        }

        public List<ProductLicense> CurrentTransientLicenses
        {
            get
            {
                try
                {
                    // Blocking read that returns null if the connector throws.
                    return ServiceConnector.GetCurrentTransientLicenses(_sessionID).ResultWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, "Failed to retrieve current transient licenses for broker session {0}", _sessionID);
                    return null;
                }
            }
        }

        public MilarexAccountLicenseSessionRules SessionRules
        {
            get
            {
                try
                {
                    // Blocking read; null means the rules could not be obtained.
                    return ServiceConnector.GetSessionRules(_sessionID).ResultWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, "Failed to retrieve session rules for broker session {0}", _sessionID);
                    return null;
                }
            }
        }

        public Task<MilarexAccountReturnValue<IMilarexAccountLicenseSession>> GetLicenseForProduct(
            MilarexAccountProductInfo productInfo, LicenseCreationParams licenseCreationParams)
        {
            // This and the license operations below pass the session id and return the connector's
            // task as is, so success, failure and exceptions come from the connector.
            return ServiceConnector.GetLicenseForProduct(_sessionID, productInfo, licenseCreationParams);
        }

        public Task<MilarexAccountReturnValue<bool>> SafelyEjectDongle(LicenseSource dongle)
        {
            return ServiceConnector.SafelyEjectDongle(_sessionID, dongle);
        }

        public Task<MilarexAccountReturnValue<bool>> GoOffline(DateTimeOffset expiryDate, LicenseSource licenseSource)
        {
            return ServiceConnector.GoOffline(_sessionID, expiryDate, licenseSource);
        }

        public Task<MilarexAccountReturnValue<bool>> BorrowLicense(BorrowLicenseParams borrowLicenseParams)
        {
            return ServiceConnector.BorrowLicense(_sessionID, borrowLicenseParams);
        }

        public Task<MilarexAccountReturnValue<bool>> ReturnBorrowedLicense(String licenseSessionId)
        {
            return ServiceConnector.ReturnBorrowedLicense(_sessionID, licenseSessionId);
        }

        public Task<MilarexAccountReturnValue<bool>> ReturnBorrowedLicense(ReturnBorrowedLicenseParameters parameters)
        {
            return ServiceConnector.ReturnBorrowedLicense(_sessionID, parameters);
        }

        public Task<MilarexAccountReturnValue<bool>> ImportBorrowedLicense(byte[] licenseFileZip)
        {
            return ServiceConnector.ImportBorrowedLicense(_sessionID, licenseFileZip);
        }

        public Task<MilarexAccountReturnValue<bool>> ExportBorrowedLicense(String fileName)
        {
            return ServiceConnector.ExportBorrowedLicense(_sessionID, fileName);
        }

        public Task<bool> HasBorrowedApplicationId(String applicationId)
        {
            return ServiceConnector.HasBorrowedApplicationId(_sessionID, applicationId);
        }

        public Task<bool> RefreshBorrowedLicenses()
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    ServiceConnector.RefreshBorrowedLicenses(_sessionID).WaitWithExceptionRethrowing();
                    return true;
                }
                catch (Exception e)
                {
                    _log.Error(e, "Exception when attempting to refresh borrowed licenses for broker session {0}", _sessionID);
                    return false;
                }
            });
        }

        /// <summary>
        /// The check is made against the license source only; no session id is passed. count
        /// defaults to 1.
        /// </summary>
        public Task<bool> LicenseSourceHasSpaceAvailable(string licenseSourceID, uint count = 1)
        {
            return ServiceConnector.LicenseSourceHasSpaceAvailable(licenseSourceID, count);
        }

        /// <summary>
        /// Marked obsolete as a warning only, so existing callers still compile, unlike
        /// RefreshGroupMemberships.
        /// </summary>
        [Obsolete("Use GetAllEntitlements")]
        public Task<bool> RefreshEntitlements()
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // The entitlement list is discarded; the task's bool only reports whether the
                    // call completed without an exception.
                    ServiceConnector.GetAllEntitlements(_sessionID, true).ResultWithExceptionRethrowing();

                    return true;
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Exception when attempting to retrieve group memberships for broker session {_sessionID}");
                    return false;
                }
            });
        }

        public Task<List<MilarexAccountLicenseEntitlementInfo>> GetAllEntitlements(GetAllEntitlementsParameters parameters)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Runs inside a started task, so the caller never blocks here. The task result
                    // is null if the connector throws.
                    return ServiceConnector.GetAllEntitlements(_sessionID, parameters).ResultWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Exception when attempting to retrieve group memberships for broker session {_sessionID}");
                    return null;
                }
            });
        }

        public Task UpdateSavedProductLicenseSelections(UpdateSavedProductLicenseSelectionsParameters parameters)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Runs in a started task; any failure is logged and the task completes
                    // normally.
                    ServiceConnector.UpdateSavedProductLicenseSelections(_sessionID, parameters).WaitWithExceptionRethrowing();
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Exception when attempting to retrieve group memberships for broker session {_sessionID}");
                }
            });
        }

        public Task<MilarexAccountLicenseEndReason> HeartbeatLicenseCheck(int licenseSessionId)
        {
            int sessionId = _sessionID;
            // The heartbeat's result and failures come straight from the connector's task.
            return ServiceConnector.HeartbeatLicenseCheck(sessionId, licenseSessionId);
        }

        /// <summary>
        ///  Inform this property that the server state has updated
        /// </summary>
        public void NotifyServerAvailableChanged()
        {
            // Listeners that re-read ServerAvailable get the connector's current value, since the
            // property is not cached.
            NotifyPropertyChanged(nameof(ServerAvailable));
        }

        #region intertype handling changed properties
        /// <summary>
        /// Each method in this region raises PropertyChanged for one property and fetches nothing.
        /// The data is loaded only when a listener reads the property, which queries the connector
        /// again.
        /// </summary>
        public void NotifyEntitlementsChanged()
        {
            NotifyPropertyChanged(nameof(Entitlements));
        }
        public void NotifyLicenseSourcesChanged()
        {
            NotifyPropertyChanged(nameof(LicenseSources));
        }
        public void NotifyBorrowedLicensesChanged()
        {
            NotifyPropertyChanged(nameof(BorrowedLicenses));
        }
        public void NotifySavedProductLicenseSelectionsChanged()
        {
            NotifyPropertyChanged(nameof(SavedProductLicenseSelections));
        }
        public void NotifyCurrentTransientLicensesUpdated()
        {
            NotifyPropertyChanged(nameof(CurrentTransientLicenses));
        }

        public void NotifySessionFaulted()
        {
            // A listener that reacts re-reads IsFaulted, which asks the connector and reports true
            // if that query fails.
            NotifyPropertyChanged(nameof(IsFaulted));
        }
        #endregion

        /// <summary>
        ///  Obtain a path to a folder where data relating to this connecctor for the current user can be stored
        /// </summary>
        public string BrokerLicenseFolderPath
        {
            get
            {
                // There is no catch here, so a connector failure propagates to the caller, unlike
                // the license getters.
                return ServiceConnector.GetMilarexAccountBrokerLicenseFolder().ResultWithExceptionRethrowing();
            }
        }

        /// <summary>
        /// The obsolete flag is set as an error, so any use fails to compile; the property returns
        /// the local path.
        /// </summary>
        [Obsolete("Use BrokerStateLocalFolderPath.\nThe code may need updating to also consider BrokerStateRoamingFolderPath", true)]
        public string BrokerStateFolderPath => BrokerStateLocalFolderPath;

        public string BrokerStateLocalFolderPath
        {
            get
            {
                // Like BrokerLicenseFolderPath, this blocks, and failures reach the caller.
                return ServiceConnector.GetMilarexAccountBrokerLocalFolder().ResultWithExceptionRethrowing();
            }
        }

        public string BrokerStateRoamingFolderPath
        {
            get
            {
                // Blocks on the connector; exceptions are not caught here.
                return ServiceConnector.GetMilarexAccountBrokerRoamingFolder().ResultWithExceptionRethrowing();
            }
        }

        #region support methods
        /// <inheritdoc/>
        public Task<List<IMilarexSupportCase>> GetSupportCases(GetSupportCasesParameters parameters)
        {
            // The support methods in this region pass the session id and return the connector's
            // task unchanged.
            return ServiceConnector.GetSupportCases(_sessionID, parameters);
        }

        /// <inheritdoc/>
        public Task<List<IMilarexSupportCase>> GetSupportCases(bool openCasesOnly = false, DateTimeOffset? casesSinceDateOnly = null)
        {
            return ServiceConnector.GetSupportCases(_sessionID, openCasesOnly, casesSinceDateOnly);
        }
        /// <inheritdoc/>
        public Task<IMilarexSupportCase> GetSupportCase(GetSupportCaseParameters parameters)
        {
            return ServiceConnector.GetSupportCase(_sessionID, parameters);
        }
        /// <inheritdoc/>
        public Task<IMilarexSupportCase> GetSupportCase(string caseId)
        {
            return ServiceConnector.GetSupportCase(_sessionID, caseId);
        }
        /// <inheritdoc/>
        public Task<IMilarexSupportCase> CreateSupportCase(CreateSupportCaseParameters parameters)
        {
            return ServiceConnector.CreateSupportCase(_sessionID, parameters);
        }
        /// <inheritdoc/>
        public Task<bool> AttachFile(AttachFileParameters parameters)
        {
            return ServiceConnector.AttachFile(_sessionID, parameters);
        }
        /// <inheritdoc/>
        public Task<bool> CreateSupportCaseFileMessage(string caseId, string fileName)
        {
            return ServiceConnector.CreateSupportCaseFileMessage(_sessionID, caseId, fileName);
        }

        /// <inheritdoc/>
        public Task<List<IMilarexAccountApplicationId>> GetSupportApplications(GetSupportApplicationsParameters parameters)
        {
            return ServiceConnector.GetSupportApplications(_sessionID, parameters);
        }
        #endregion
        #region downloads methods
        /// <inheritdoc/>
        public Task<List<IMilarexDownloadChannel>> GetDownloadChannels()
        {
            // The download methods in this region forward to the connector with the session id and
            // add no handling of their own.
            return ServiceConnector.GetDownloadChannels(_sessionID);
        }
        /// <inheritdoc/>
        public Task<List<IMilarexDownloadChannel>> GetDownloadChannels(GetDownloadChannelsParameters parameters)
        {
            return ServiceConnector.GetDownloadChannels(_sessionID, parameters);
        }
        /// <inheritdoc/>
        public Task<List<IMilarexDownloadInfo>> GetDownloadsFromChannel(string downloadsUri)
        {
            return ServiceConnector.GetDownloadsFromChannel(_sessionID, downloadsUri);
        }
        /// <inheritdoc/>
        public Task<List<IMilarexDownloadInfo>> GetDownloadsFromChannel(GetDownloadsFromChannelParameters parameters)
        {
            return ServiceConnector.GetDownloadsFromChannel(_sessionID, parameters);
        }
        /// <inheritdoc/>
        public Task<IMilarexDownloadInfoFull> GetFullDownloadInfoFromDownload(string downloadUri)
        {
            return ServiceConnector.GetFullDownloadInfoFromDownload(_sessionID, downloadUri);
        }
        /// <inheritdoc/>
        public Task<IMilarexDownloadInfoFull> GetFullDownloadInfoFromDownload(GetFullDownloadInfoFromDownloadParameters parameters)
        {
            return ServiceConnector.GetFullDownloadInfoFromDownload(_sessionID, parameters);
        }
        /// <inheritdoc/>
        public Task<List<IMilarexDownloadInfo>> GetDownloadsForUser()
        {
            return ServiceConnector.GetDownloadsForUser(_sessionID);
        }
        /// <inheritdoc/>
        public Task<List<IMilarexDownloadInfo>> GetDownloadsForUser(GetDownloadsForUserParameters parameters)
        {
            return ServiceConnector.GetDownloadsForUser(_sessionID, parameters);
        }
        /// <inheritdoc/>
        public Task<IMilarexDownloadRules> GetDownloadRules()
        {
            return ServiceConnector.GetDownloadRules(_sessionID);
        }
        /// <inheritdoc/>
        public Task<IMilarexDownloadRules> GetDownloadRules(GetDownloadRulesParameters parameters)
        {
            return ServiceConnector.GetDownloadRules(_sessionID, parameters);
        }

        /// <inheritdoc/>
        public Task<string> GetRedirectDownloadUri(GetRedirectDownloadUriParameters parameters)
        {
            return ServiceConnector.GetRedirectDownloadUri(_sessionID, parameters);
        }
        #endregion
        #region additional service methods

        public Uri Login
        {
            get
            {
                // The null-conditional returns null when the links could not be fetched, rather
                // than throwing.
                return GetMilarexAccountLinks()?.Login;
            }
        }

        public Uri Register
        {
            get
            {
                return GetMilarexAccountLinks()?.Register;
            }
        }

        public Uri PrivacyPolicy
        {
            get
            {
                // Policy links are cached separately from account links and fetched under their
                // own lock.
                return GetMilarexPolicyLinks()?.Privacy;
            }
        }

        public Uri TelemetryPolicy
        {
            get
            {
                return GetMilarexPolicyLinks()?.Telemetry;
            }
        }

        /// <summary>
        /// On the first successful call the links are fetched and cached, and later calls return
        /// the cached object. The lock is held during the blocking fetch, so concurrent callers
        /// wait and then see the cached value. After a failure _links stays null and the next call
        /// retries.
        /// </summary>
        private MilarexAccountLinks GetMilarexAccountLinks()
        {
            lock (_linksMutex)
            {
                if (_links == null)
                {
                    try
                    {
                        // .Result blocks while the lock is held; an exception leaves _links null.
                        _links = ServiceConnector.GetMilarexAccountLinks(_sessionID).Result;
                    }
                    catch (Exception e)
                    {
                        _log.Error(e, "Exception when attempting to obtain Milarex Account links for broker session {0}", _sessionID);
                    }
                }

                return _links;
            }
        }

        private MilarexPolicyLinks GetMilarexPolicyLinks()
        {
            lock (_policyLinksMutex)
            {
                if (_policyLinks == null)
                {
                    try
                    {
                        // Same lazy fetch as account links. A failure is logged and retried on the
                        // next read.
                        _policyLinks = ServiceConnector.GetMilarexPolicyLinks(_sessionID).Result;
                    }
                    catch (Exception e)
                    {
                        _log.Error(e, "Exception when attempting to obtain Milarex policy links for broker session {0}", _sessionID);
                    }
                }

                return _policyLinks;
            }
        }

        #endregion

        public IReadOnlyList<IMilarexAccountWorkbenchSession> WorkbenchSessions
        {
            get
            {
                try
                {
                    // Each read builds new handles, one per id the connector returns, in a new
                    // list. No handle is reused between reads.
                    return ServiceConnector.GetWorkbenchSessionIds().Result.Select(x => new MilarexAccountWorkbenchSessionHandle(ServiceConnector, x)).ToList();
                }
                catch (Exception e)
                {
                    _log.Error(e, "Exception when attempting to obtain WorkbenchSessionIds");
                    // Unlike most getters here, the error is logged and then rethrown to the
                    // caller.
                    throw;
                }
            }
        }

        public void SessionStarted(IMilarexAccountWorkbenchSession workbenchSession)
        {
            // The session is attached before the connector starts it, so property changes raised
            // during start are already forwarded.
            AttachWorkbenchSession(workbenchSession);
            ServiceConnector.StartWorkbenchSession();
        }

        public void AttachWorkbenchSession(IMilarexAccountWorkbenchSession workbenchSession)
        {
            // Removes the handler from the previous local session, so switching sessions does not
            // leave two sessions reporting through this object.
            if (ServiceConnector.LocalWorkbenchSession != null)
            {
                ServiceConnector.LocalWorkbenchSession.PropertyChanged -= WorkbenchSessionPropertyChanged;
            }

            // The as cast gives null when the argument is not a local workbench session. The
            // handler is still subscribed on the argument in that case, but disposal then has no
            // local session to unhook it from.
            ServiceConnector.LocalWorkbenchSession = workbenchSession as IMilarexAccountLocalWorkbenchSession;
            workbenchSession.PropertyChanged += WorkbenchSessionPropertyChanged;
        }

        public void SendMessageToSession(int processId, string message, IMessageContext context)
        {
            // A message for this process goes straight to the in-process session; a message for
            // any other process id is sent through the connector.
            if (processId == Process.GetCurrentProcess().Id)
            {
                // With no local session attached, the message is dropped without error.
                ServiceConnector.LocalWorkbenchSession?.SendMessageToSession(message, context);
            }
            else
            {
                ServiceConnector.SendMessageToSession(processId, message, context);
            }
        }

        public void WorkbenchSessionPropertyChanged(object sessionObject, PropertyChangedEventArgs args)
        {
            // Senders that are not workbench sessions are ignored.
            IMilarexAccountWorkbenchSession session = sessionObject as IMilarexAccountWorkbenchSession;
            if (session == null)
            {
                return;
            }

            // Only these two property names are passed on. For example, an ActiveApplication
            // change on the session with process id 1234 becomes SetActiveApplication(1234,
            // session.ActiveApplication), and any other name is ignored.
            switch (args.PropertyName)
            {
                case nameof(IMilarexAccountWorkbenchSession.ActiveApplication):
                    ServiceConnector.SetActiveApplication(session.ProcessId, session.ActiveApplication);
                    break;
                case nameof(IMilarexAccountWorkbenchSession.RunningApplications):
                    ServiceConnector.SetRunningApplications(session.ProcessId, session.RunningApplications);
                    break;
            }
        }

        #region MilarexGenericServices

        public Task<List<MilarexGenericService>> GetServices()
        {
            // The generic service methods below pass the session id to the connector's matching
            // GetGenericService calls and return its task unchanged.
            return ServiceConnector.GetGenericServices(_sessionID);
        }

        public Task<List<MilarexGenericService>> GetServices(GetServicesParameters parameters)
        {
            return ServiceConnector.GetGenericServices(_sessionID, parameters);
        }

        public Task<MilarexGenericServiceToken> GetServiceToken(string serviceName, TimeSpan requestedDuration)
        {
            return ServiceConnector.GetGenericServiceToken(_sessionID, serviceName, requestedDuration);
        }

        public Task<MilarexGenericServiceToken> GetServiceToken(GetServiceTokenParameters parameters)
        {
            return ServiceConnector.GetGenericServiceToken(_sessionID, parameters);
        }

        #endregion
    }
}
