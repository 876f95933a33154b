using Milarex.AccountModel;
using Milarex.Libraries.Logging;
using Milarex.Libraries.Notification;
using Milarex.Libraries.WCFSupport;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;

namespace Milarex.AccountServices
{
  /// <summary>
  /// A class which connects to the Milarex Account Broker if it is not already running and allows call pass-through
  /// to the broker service.
  /// </summary>
  internal class MilarexAccountServiceConnector : BrokerDisposableBase, IMilarexAccountSessionManagementInternal, IMilarexAccountSessionManagement, IMilarexAccountServiceCallbackInterface
  {
    /// <summary>
    /// The name of the executable Milarex Account broker process file name on disk.
    /// </summary>
    private const string MilarexAccountBrokerProcessFileName = "MilarexAccountBroker.exe";

    /// <summary>
    /// The time to allow for connecting to the service before giving up.
    /// </summary>
    private TimeSpan BrokerConnectionTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// The remote interface onto the milarex account service.
    /// </summary>
    private IMilarexAccountService _serviceInterface;

    /// <summary>
    /// The maximum retry count for repeated calls to the service if there have been communication exceptions.
    /// </summary>
    private int MaximumCallRetryCount = 10;

    /// <summary>
    /// Mutex used to control access to variables.
    /// </summary>
    private readonly object _accessMutex = new object();

    /// <summary>
    /// The weak reference list of connected Milarex Account Sessions.
    /// </summary>
    private List<WeakReference> _sessions = new List<WeakReference>();

    /// <summary>
    /// Dictionary of license sessions that this process has open.
    /// </summary>
    private Dictionary<int, MilarexAccountLicenseSession> _licenseSessions = new Dictionary<int, MilarexAccountLicenseSession>();

    /// <summary>
    /// The log on which this class should log messages.
    /// </summary>
    private ILogger _log;

    /// <summary>
    /// The path to the MilarexAccount services folder.
    /// </summary>
    private string _milarexAccountServicesInstallDir;

    /// <summary>
    /// The server address override to be passed to the MilarexAccountBroker process when it is launched.
    /// </summary>
    private string _milarexAccountServerAddressOverride;

    /// <summary>
    /// The process id of this process.
    /// </summary>
    private int _processID;

    /// <summary>
    /// True if the connector is connected to the broker. False if it is not.
    /// </summary>
    private bool _connectedToBroker;

    /// <summary>
    /// True if the connection of this connector to the broker service is in progress.
    /// </summary>
    private bool _brokerConnectionInProgress;

    /// <summary>
    /// A count of successful connections to the Milarex Account broker by this connector.
    /// </summary>
    private int _brokerConnectionCount = 0;

    /// <summary>
    /// True if the server disconnection is in progress.
    /// This handles multiple threads trying to disconnect by ensuring only one attempt happens at a time.
    /// </summary>
    private bool _brokerDisconnectionInProgress = false;

    /// <summary>
    /// True if the service is currently attempting to reconnect.
    /// This handles multiple threads attempting to reconnect at the same time.
    /// </summary>
    private bool _brokerReconnectionInProgress;

    /// <summary>
    /// Waitable event for the broker connection process.
    /// </summary>
    private ManualResetEvent _brokerConnectionAttemptComplete = new ManualResetEvent(initialState: true);

    /// <summary>
    /// Waitable event for the broker disconnection process.
    /// </summary>
    private ManualResetEvent _brokerDisconnectionAttemptComplete = new ManualResetEvent(initialState: true);

    /// <summary>
    /// Waitable event for the broker reconnection process.
    /// </summary>
    private ManualResetEvent _brokerReconnectionAttemptComplete = new ManualResetEvent(initialState: true);

    /// <summary>
    /// True when the Milarex Account server is available.
    /// </summary>
    private bool _serverAvailable = false;

    /// <summary>
    /// True when the Milarex Account server is available.
    /// </summary>
    public bool ServerAvailable
    {
      get
      {
        return _serverAvailable;
      }
      private set
      {
        // Sessions are notified only on a real change. The live list is copied under the lock and
        // the notifications run outside it, so a session handler that calls back into this
        // connector cannot deadlock on _accessMutex.
        if (_serverAvailable != value)
        {
          _serverAvailable = value;
          List<MilarexAccountSession> liveSessions;
          lock (_accessMutex)
          {
            // The weak references are resolved to strong ones while the list is built, so a
            // session cannot be collected between the IsAlive check and the notification.
            liveSessions = _sessions.Select(x => x.Target as MilarexAccountSession).Where(x => x != null).ToList();
          }
          foreach (MilarexAccountSession session in liveSessions)
          {
            session.NotifyServerAvailableChanged();
          }
        }
      }
    }

    /// <summary>
    /// A string containing the proxy information for the server.
    /// </summary>
    public string ProxyInformation => GetProxyInformation().ResultWithExceptionRethrowing();

    /// <summary>
    /// True when the default Milarex Account server is being used.
    /// </summary>
    public bool IsUsingDefaultServer => _serviceInterface.GetIsUsingDefaultServer();

    /// <summary>
    /// The local Workbench session to use for this connector.
    /// </summary>
    internal IMilarexAccountLocalWorkbenchSession? LocalWorkbenchSession { get; set; } = null;

    /// <summary>
    /// Constructor to initialize Milarex Account activities with the broker service.
    /// </summary>
    /// <param name="milarexAccountServicesInstallDir">The directory in which the Milarex Account services have been installed.</param>
    /// <param name="milarexAccountServerAddressOverride">
    /// The server address override to be passed to the MilarexAccountBroker process when it is launched.
    /// Null for no server address override.
    /// </param>
    /// <param name="log">The log on which to log messages. Null for NullLogger</param>
    public MilarexAccountServiceConnector(string milarexAccountServicesInstallDir, string? milarexAccountServerAddressOverride = null, ILogger? log = null)
    {
      // A null log is replaced by a NullLogger, so the class never has to check _log for null.
      _log = log ?? new NullLogger();
      _milarexAccountServicesInstallDir = milarexAccountServicesInstallDir;
      _milarexAccountServerAddressOverride = milarexAccountServerAddressOverride;
      // The current process ID identifies this process to the broker on most calls, and it is the
      // key the broker uses to disconnect or restore all of this process's sessions.
      _processID = Process.GetCurrentProcess().Id;
    }

    /// <inheritdoc/>
    protected override void DisposeManagedResources()
    {
      // Only the wait events are released here. The broker connection itself is closed through
      // DisconnectFromBroker.
      _brokerConnectionAttemptComplete.Dispose();
      _brokerDisconnectionAttemptComplete.Dispose();
      _brokerReconnectionAttemptComplete.Dispose();
    }

    #region IMilarexAccountSessionManagement
    /// <inheritdoc/>
    public Task<IMilarexAccountSession?> ConnectSessionAsync(SessionConnectionParams connectionParams)
    {
      return Task.Factory.StartNew<IMilarexAccountSession?>(() =>
      {
        // A null session ID from the broker means the session was not created, and the task then
        // returns null instead of throwing.
        int? sessionId = CallServiceTaskWithFailureRecovery(() =>
         {
           return _serviceInterface.ConnectSession(_processID, connectionParams);
         }, "ConnectSession");
        if (sessionId == null)
        {
          return null;
        }

        MilarexAccountSession session = new MilarexAccountSession(this, sessionId.Value, _log);
        
        // The server availability is fetched right after the session is created, so that
        // ServerAvailable is current before the caller first uses the session.
        bool? available = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.IsMilarexAccountServerAvailable();
        }, "IsMilarexAccountServerAvailable");
        if (available == null)
        {
          // If availability cannot be read, the new session is disposed before returning null.
          session.Dispose();
          return null;
        }
        ServerAvailable = available.Value;

        // Keep a weak reference to the session so that it can be notified of broker events.
        lock (_accessMutex)
        {
          // Dead weak references are pruned only here, when sessions are added, so the list grows
          // only up to the number of sessions that are still reachable.
          _sessions.RemoveAll(x => !x.IsAlive);
          _sessions.Add(new WeakReference(session));
        }

        return session;
      });
    }

    /// <inheritdoc/>
    public Task DisconnectSessionAsync(int sessionID)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() => { _serviceInterface.DisconnectSession(_processID, sessionID); }, "DisconnectSession");
      });
    }

    /// <inheritdoc/>
    public Task DisconnectAllSessionsForProcessAsync()
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() => { _serviceInterface.DisconnectAllSessionsForProcess(_processID); }, "DisconnectAllSessionsForProcess");
      });
    }

    /// <inheritdoc/>
    public Task RequestCloseSessionOnDisconnect(int sessionID)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.RequestCloseSessionOnDisconnect(_processID, sessionID);
        }, "RequestCloseSessionOnDisconnect");
      });
    }

    /// <inheritdoc/>
    public Task<bool> IsMilarexAccountServerAvailable()
    {
      return Task.Factory.StartNew<bool>(() =>
      {
        NotifyServerAvailabilityChanged(CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.IsMilarexAccountServerAvailable();
        }, "IsMilarexAccountServerAvailable"));

        return ServerAvailable;
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountReturnValue<IMilarexAccountLicenseSession?>> GetLicenseForProduct(int sessionID, MilarexAccountProductInfo productInfo, LicenseCreationParams licenseCreationParams)
    {
      return Task.Factory.StartNew<MilarexAccountReturnValue<IMilarexAccountLicenseSession?>>(() =>
      {
        // Acquire the license from the broker service.
        var returnValue = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetLicenseForProduct(_processID, sessionID, productInfo, licenseCreationParams);
        }, "GetLicenseForProduct");
        if (!returnValue.Success)
        {
          return new MilarexAccountReturnValue<IMilarexAccountLicenseSession?>(returnValue.Error);
        }

        // On success the return value is expected to be non-null. The null-forgiving operator here
        // does no checking.
        BrokerLicenseSessionInfo retrievedInfo = returnValue.ReturnValue!;
        int licenseSessionID = retrievedInfo.LicenseSessionID;

        MilarexAccountLicenseSession licenseSession;
        lock (_accessMutex)
        {
          // Add the license to the local recording of license sessions.
          if (!_licenseSessions.TryGetValue(licenseSessionID, out licenseSession!))
          {
            licenseSession = new MilarexAccountLicenseSession(this, licenseSessionID, sessionID, _log)
            {
              LicenseType = retrievedInfo.LicenseType,
              LicenseHostName = retrievedInfo.LicenseHostName,
              LicenseHostType = retrievedInfo.LicenseHostType,
              LicenseSessionId = licenseSessionID,
              LicenseString = retrievedInfo.LicenseString,
              ExpirationDate = retrievedInfo.ExpirationDate,
              UserInactivityTimeout = retrievedInfo.UserInactivityTimeout,
              ProductLicenses= retrievedInfo.ProductLicenses,
              IsSuspended = false,
            };
            _licenseSessions.Add(licenseSessionID, licenseSession);
          }
        }
        return new MilarexAccountReturnValue<IMilarexAccountLicenseSession?>(new MilarexAccountLicenseSessionConnectionInstance(licenseSession));
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountReturnValue<bool>> HotswapLicense(int licenseSessionID, int webSessionID)
    {
      return Task.Factory.StartNew<MilarexAccountReturnValue<bool>>(() =>
      {
        // Relinquish the license in the broker service.
        var returnValue = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.HotswapLicense(_processID, webSessionID, licenseSessionID);
        }, "HotswapLicense");

        return returnValue;
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountReturnValue<bool>> SafelyEjectDongle(int webSessionID, LicenseSource dongle)
    {
      return Task.Factory.StartNew<MilarexAccountReturnValue<bool>>(() =>
      {
        var returnValue = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.SafelyEjectDongle(_processID, webSessionID, dongle);
        }, "SafelyEjectDongle");

        return returnValue;
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountReturnValue<bool>> GoOffline(int webSessionID, DateTimeOffset expiryDate, LicenseSource licenseSource)
    {
      return Task.Factory.StartNew<MilarexAccountReturnValue<bool>>(() =>
      {
        var returnValue = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GoOffline(_processID, webSessionID, expiryDate, licenseSource);
        }, "GoOffline");

        return returnValue;
      });
    }

    /// <inheritdoc/>
    public Task ReleaseLicense(int licenseSessionID)
    {
      // Remove from the local recording of license sessions.
      lock (_accessMutex)
      {
        _licenseSessions.Remove(licenseSessionID);
      }

      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          // Relinquish the license in the broker service.
          _serviceInterface.ReleaseLicense(_processID, licenseSessionID);
        }, "ReleaseLicense");
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountReturnValue<bool>> BorrowLicense(int sessionId, BorrowLicenseParams borrowLicenseParams)
    {
      return Task.Factory.StartNew<MilarexAccountReturnValue<bool>>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.BorrowLicense(_processID, sessionId, borrowLicenseParams);
        }, "BorrowLicense");
      });
    }

    public Task<MilarexAccountReturnValue<bool>> ReturnBorrowedLicense(int sessionId, string licenseSessionId)
    {
      return Task.Factory.StartNew<MilarexAccountReturnValue<bool>>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.ReturnBorrowedLicense(_processID, sessionId, licenseSessionId);
        }, "ReturnBorrowedLicense");
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountReturnValue<bool>> ReturnBorrowedLicense(int sessionId, ReturnBorrowedLicenseParameters parameters)
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
          return CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.ReturnBorrowedLicense(_processID, sessionId, parameters);
          }, "ReturnBorrowedLicense");
        }
        catch (NotSupportedException)
        {
          // Fallback for a broker without the parameter-object overload: the call is repeated
          // through the older string-ID form, using only LicenseSessionId from the parameters. The
          // same pattern is used in the other NotSupportedException handlers that call an older
          // overload.
          return ReturnBorrowedLicense(sessionId, parameters.LicenseSessionId).Result;
        }
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountReturnValue<bool>> ImportBorrowedLicense(int sessionId, byte[] licenseFileZip)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.ImportBorrowedLicense(_processID, sessionId, licenseFileZip);
        }, "ImportBorrowedLicense");
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountReturnValue<bool>> ExportBorrowedLicense(int sessionId, string fileName)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.ExportBorrowedLicense(_processID, sessionId, fileName);
        }, "ExportBorrowedLicense");
      });
    }

    /// <inheritdoc/>
    public Task<bool> HasBorrowedApplicationId(int sessionId, string applicationId)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.HasBorrowedApplicationId(_processID, sessionId, applicationId);
        }, "HasBorrowedApplicationId");
      });
    }

    /// <inheritdoc/>
    public Task RefreshBorrowedLicenses(int sessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.RefreshBorrowedLicenses(_processID, sessionId);
        }, "RefreshBorrowedLicenses");
      });
    }

    /// <inheritdoc/>
    public Task<List<BorrowedLicense>?> GetBorrowedLicenses(int sessionId)
    {
      return Task.Factory.StartNew<List<BorrowedLicense>?>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetBorrowedLicenses(_processID, sessionId);
        }, "GetBorrowedLicenses");
      });
    }

    /// <inheritdoc/>
    public Task<List<LicenseSource>?> GetAvailableLicenseSources(int sessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetAvailableLicenseSources(_processID, sessionId);
        }, "GetAvailableLicenseSources");
      });
    }

    /// <inheritdoc/>
    public Task<bool> LicenseSourceHasSpaceAvailable(string licenseSourceId, uint count)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.LicenseSourceHasSpaceAvailable(_processID, licenseSourceId, count);
        }, "LicenseSourceHasSpaceAvailable");
      });
    }

    /// <inheritdoc/>
    public Task<List <MilarexAccountGroupInfo>?> GetGroups(int sessionId, bool forceRefresh)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetGroups(_processID, sessionId, forceRefresh);
        }, "GetGroups");
      });
    }

    /// <inheritdoc/>
    public Task<List<MilarexAccountGroupInfo>?> GetGroups(int sessionId, GetGroupsParameters parameters)
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
          return CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetGroups(_processID, sessionId, parameters);
          }, "GetGroups");
        }
        catch (NotSupportedException)
        {
          return GetGroups(sessionId, parameters.ForceRefresh).Result;
        }
      });
    }

    /// <inheritdoc/>
    public Task UpdateCultureCode(int sessionId, string cultureCode)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.UpdateCultureCode(_processID, sessionId, cultureCode);
        }, "UpdateCultureCode");
      });
    }

    /// <inheritdoc/>
    public Task UpdateParentWindow(int sessionId, IntPtr parentWindow)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.UpdateParentWindow(_processID, sessionId, parentWindow);
        }, "UpdateParentWindow");
      });
    }

    /// <inheritdoc/>
    public Task<List<MilarexAccountLicenseEntitlementInfo>?> GetAllEntitlements(int sessionId, bool forceRefresh)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetAllEntitlements(_processID, sessionId, forceRefresh);
        }, "GetAllEntitlements");
      });
    }

    /// <inheritdoc/>
    public Task<List<MilarexAccountLicenseEntitlementInfo>?> GetAllEntitlements(int sessionId, GetAllEntitlementsParameters parameters)
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
          return CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetAllEntitlements(_processID, sessionId, parameters);
          }, "GetAllEntitlements");
        }
        catch (NotSupportedException)
        {
          return GetAllEntitlements(sessionId, parameters.ForceRefresh).Result;
        }
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountLicenseEndReason?> HeartbeatLicenseCheck(int milarexAccountSessionId, int licenseSessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
          return CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.HeartbeatLicenseCheck(milarexAccountSessionId, licenseSessionId);
          }, "HeartbeatLicenseCheck");
        }
        catch (NotSupportedException)
        {
          // A broker without heartbeat support reports null here, not an end reason.
          return null;
        }
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountLicenseSessionRules?> GetSessionRules(int sessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetSessionRules(_processID, sessionId);
        }, "GetSessionRules");
      });
    }

    /// <inheritdoc/>
    public Task<List<ProductLicense>?> GetSavedProductLicenseSelections(int sessionId)
    {
      return Task.Factory.StartNew<List<ProductLicense>?>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetSavedProductLicenseSelections(_processID, sessionId);
        }, "GetSavedProductLicenseSelections");
      });
    }

    /// <inheritdoc/>
    public Task<List<ProductLicense>?> GetCurrentTransientLicenses(int sessionId)
    {
      return Task.Factory.StartNew<List<ProductLicense>?>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetCurrentTransientLicenses(_processID, sessionId);
        }, "GetCurrentTransientLicenses");
      });
    }

    /// <inheritdoc/>
    public Task SetSavedProductLicenseSelections(int sessionId, List<ProductLicense> selections)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.SetSavedProductLicenseSelections(_processID, sessionId, selections);
        }, "SetSavedProductLicenseSelections");
      });
    }

    /// <inheritdoc/>
    public Task UpdateSavedProductLicenseSelections(int sessionId, UpdateSavedProductLicenseSelectionsParameters parameters)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.UpdateSavedProductLicenseSelections(_processID, sessionId, parameters);
        }, "UpdateSavedProductLicenseSelections");
      });
    }

    /// <inheritdoc/>
    public Task<IMilarexSupportCase?> CreateSupportCase(int sessionId, CreateSupportCaseParameters parameters)
    {
      return Task.Factory.StartNew<IMilarexSupportCase?>(() =>
      {
        BrokerSupportInfo? supportInfo = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.CreateSupportCase(_processID, sessionId, parameters);
        }, "CreateSupportCase");

        return ToSupportCase(supportInfo);
      });
    }

    /// <inheritdoc/>
    public Task<IMilarexSupportCase?> GetSupportCase(int sessionId, string caseId)
    {
      return Task.Factory.StartNew(() =>
      {
        BrokerSupportInfo? supportInfo = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetSupportCase(_processID, sessionId, caseId);
        }, "GetSupportCase");

        return ToSupportCase(supportInfo);
      });
    }

    /// <inheritdoc/>
    public Task<IMilarexSupportCase?> GetSupportCase(int sessionId, GetSupportCaseParameters parameters)
    {
      return Task.Factory.StartNew<IMilarexSupportCase?>(() =>
      {
        try
        {
          BrokerSupportInfo? supportInfo = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetSupportCase(_processID, sessionId, parameters);
          }, "GetSupportCase");

          return ToSupportCase(supportInfo);
        }
        catch (NotSupportedException)
        {
          return GetSupportCase(sessionId, parameters.CaseId).Result;
        }
      });
    }

    private IMilarexSupportCase? ToSupportCase(BrokerSupportInfo? supportInfo)
    {
      if (supportInfo == null)
      {
        return null;
      }

      return new MilarexSupportCaseInstance(new MilarexSupportCase(this, _log)
      {
        CaseID = supportInfo.SupportCaseID,
        Subject = supportInfo.SupportSubject,
        UserID = supportInfo.SupportUserID,
        Status = supportInfo.SupportStatus,
        SalesForceCaseNumber = supportInfo.SupportSalesForceCaseNumber,
        CreatedTime = supportInfo.CreatedTime,
        WorkbenchAppName = supportInfo.WorkbenchAppName,
        Category = supportInfo.SupportCategory,
        Description = supportInfo.SupportDescription,
        Messages = supportInfo.Messages,
        Attachments = supportInfo.Attachments,
      });
    }

    /// <inheritdoc/>
    public Task<List<IMilarexSupportCase>?> GetSupportCases(int sessionId, bool openCasesOnly = false, DateTimeOffset? casesSinceDateOnly = null)
    {
      return Task.Factory.StartNew<List<IMilarexSupportCase>?>(() =>
      {
        List<BrokerSupportInfo>? supportCases = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetSupportCases(_processID, sessionId, openCasesOnly, casesSinceDateOnly);
        }, "GetSupportCases");

        return ToMilarexSupportCases(supportCases);
      });
    }

    /// <inheritdoc/>
    public Task<List<IMilarexSupportCase>?> GetSupportCases(int sessionId, GetSupportCasesParameters parameters)
    {
      return Task.Factory.StartNew<List<IMilarexSupportCase>?>(() =>
      {
        try
        {
          List<BrokerSupportInfo>? supportCases = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetSupportCases(_processID, sessionId, parameters);
          }, "GetSupportCases");

          return ToMilarexSupportCases(supportCases);

        }
        catch (NotSupportedException)
        {
          return GetSupportCases(sessionId, parameters.OpenCasesOnly, parameters.CasesSinceDateOnly).Result;
        }
      });
    }

    private List<IMilarexSupportCase>? ToMilarexSupportCases(List<BrokerSupportInfo>? supportCases)
    {
      if (supportCases == null)
      {
        return null;
      }

      return supportCases.Select(ToSupportCase).ToList();
    }

    /// <inheritdoc/>
    public Task<bool> AttachFile(int sessionId, AttachFileParameters parameters)
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
          return CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.AttachFile(_processID, sessionId, parameters);
          }, "AttachFile");
        }
        catch (NotSupportedException)
        {
          // An older broker is asked to create a file message from the case ID and file name only.
          // Any other fields of the parameters are not sent.
          return CreateSupportCaseFileMessage(sessionId, parameters.CaseId, parameters.FileName).Result;
        }
      });
    }

    /// <inheritdoc/>
    public Task<bool> CreateSupportCaseFileMessage(int sessionId, string caseId, string fileName)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.CreateSupportCaseFileMessage(_processID, sessionId, caseId, fileName);
        }, "CreateSupportCaseFileMessage");
      });
    }

    /// <inheritdoc/>
    public Task<List<IMilarexAccountApplicationId>?> GetSupportApplications(int sessionId, GetSupportApplicationsParameters parameters)
    {
      return Task.Factory.StartNew<List<IMilarexAccountApplicationId>?>(() =>
      {
        try
        {
          return CallServiceTaskWithFailureRecovery(() =>
          {
            List<MilarexAccountApplicationId>? supportApplications = _serviceInterface.GetSupportApplications(_processID, sessionId, parameters);
            if(supportApplications == null)
            {
              return null;
            }

            return supportApplications.Cast<IMilarexAccountApplicationId>().ToList();
          }, "GetSupportApplications");
 
        }
        catch (NotSupportedException)
        {
          return null;
        }
      });
    }

    /// <inheritdoc/>
    public Task<string?> GetMilarexAccountBrokerLicenseFolder()
    {
      return Task.Factory.StartNew<string?>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetMilarexAccountBrokerLicenseFolder();
        }, "GetMilarexAccountBrokerLicenseFolder");
      });
    }

    /// <inheritdoc/>
    public Task<string?> GetMilarexAccountBrokerLocalFolder()
    {
      return Task.Factory.StartNew<string?>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetMilarexAccountBrokerLocalFolder();
        }, "GetMilarexAccountBrokerLocalFolder");
      });
    }

    /// <inheritdoc/>
    public Task<string?> GetMilarexAccountBrokerRoamingFolder()
    {
      return Task.Factory.StartNew<string?>(() =>
      {
        try
        {
          return CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetMilarexAccountBrokerRoamingFolder();
          }, "GetMilarexAccountBrokerRoamingFolder");
        }
        catch (NotSupportedException)
        {
          return null;
        }
      });
    }

    /// <inheritdoc/>
    public Task<string?> GetProxyInformation()
    {
      return Task.Factory.StartNew<string?>(() =>
      {
        try
        {
          return CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetProxyInformation();
          }, "GetProxyInformation");
        }
        catch (NotSupportedException)
        {
          return null;
        }
      });
    }

    /// <inheritdoc/>
    public Task<List<IMilarexDownloadChannel>?> GetDownloadChannels(int sessionId)
    {
      return Task.Factory.StartNew<List<IMilarexDownloadChannel>?>(() =>
      {
        List<BrokerDownloadChannelInfo>? downloadChannels = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetDownloadChannels(_processID, sessionId);
        }, "GetDownloadChannels");
        return ToMilarexDownloadChannels(downloadChannels);
      });
    }

    /// <inheritdoc/>
    public Task<List<IMilarexDownloadChannel>?> GetDownloadChannels(int sessionId, GetDownloadChannelsParameters parameters)
    {
      return Task.Factory.StartNew<List<IMilarexDownloadChannel>?>(() =>
      {
        try
        {
          List<BrokerDownloadChannelInfo>? downloadChannels = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetDownloadChannels(_processID, sessionId, parameters);
          }, "GetDownloadChannels");
          return ToMilarexDownloadChannels(downloadChannels);
        }
        catch (NotSupportedException)
        {
          return GetDownloadChannels(sessionId).Result;
        }
      });
    }

    private List<IMilarexDownloadChannel>? ToMilarexDownloadChannels(List<BrokerDownloadChannelInfo>? downloadChannels)
    {
      if (downloadChannels == null)
      {
        return null;
      }

      var downloadChannelDTOs = new List<IMilarexDownloadChannel>();

      foreach (var brokerChannel in downloadChannels)
      {
        var retrievedChannel = new MilarexDownloadChannel(this, _log)
        {
          DownloadsUri = brokerChannel.DownloadsUri,
          DownloadsListUri = brokerChannel.DownloadsListUri,
        };

        downloadChannelDTOs.Add(new MilarexDownloadChannelInstance(retrievedChannel));
      }

      return downloadChannelDTOs;
    }

    /// <inheritdoc/>
    public Task<List<IMilarexDownloadInfo>?> GetDownloadsFromChannel(int sessionId, string downloadsUri)
    {
      return Task.Factory.StartNew<List<IMilarexDownloadInfo>?>(() =>
      {
        List<BrokerDownloadInfo>? downloads = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetDownloadsFromChannel(_processID, sessionId, downloadsUri);
        }, "GetDownloadsFromChannel");

        return ToMilarexDownloads(downloads, isUserSpecific: false);
      });
    }

    /// <inheritdoc/>
    public Task<List<IMilarexDownloadInfo>?> GetDownloadsFromChannel(int sessionId, GetDownloadsFromChannelParameters parameters)
    {
      return Task.Factory.StartNew<List<IMilarexDownloadInfo>?>(() =>
      {
        try
        {
          List<BrokerDownloadInfo>? downloads = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetDownloadsFromChannel(_processID, sessionId, parameters);
          }, "GetDownloadsFromChannel");

          return ToMilarexDownloads(downloads, isUserSpecific: false);
        }
        catch (NotSupportedException)
        {
          return GetDownloadsFromChannel(sessionId, parameters.DownloadChannelUri).Result;
        }
      });
    }

    /// <inheritdoc/>
    public Task<List<IMilarexDownloadInfo>?> GetDownloadsForUser(int sessionId)
    {
      return Task.Factory.StartNew<List<IMilarexDownloadInfo>?>(() =>
      {
        List<BrokerDownloadInfo>? downloads = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetDownloadsForUser(_processID, sessionId);
        }, "GetDownloadsForUser");

        return ToMilarexDownloads(downloads, isUserSpecific: true);
      });
    }

    /// <inheritdoc/>
    public Task<List<IMilarexDownloadInfo>?> GetDownloadsForUser(int sessionId, GetDownloadsForUserParameters parameters)
    {
      return Task.Factory.StartNew<List<IMilarexDownloadInfo>?>(() =>
      {
        try
        {
          List<BrokerDownloadInfo>? downloads = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetDownloadsForUser(_processID, sessionId, parameters);
          }, "GetDownloadsForUser");

          return ToMilarexDownloads(downloads, isUserSpecific: true);
        }
        catch (NotSupportedException)
        {
          return GetDownloadsForUser(sessionId).Result;
        }
      });
    }

    private List<IMilarexDownloadInfo>? ToMilarexDownloads(List<BrokerDownloadInfo>? downloads, bool isUserSpecific)
    {
      if (downloads == null)
      {
        return null;
      }

      var downloadDTOs = new List<IMilarexDownloadInfo>();
      foreach (var retrievedBrokerDownload in downloads)
      {
        var retrievedDownload = new MilarexDownloadInfo()
        {
          ForBuildId = retrievedBrokerDownload.ForBuildId,
          Name = retrievedBrokerDownload.Name,
          ProductFamily = retrievedBrokerDownload.ProductFamily,
          DevelopmentStream = retrievedBrokerDownload.DevelopmentStream,
          VersionNumber = retrievedBrokerDownload.VersionNumber,
          VersionName = retrievedBrokerDownload.VersionName,
          BuildId = retrievedBrokerDownload.BuildId,
          BuildName = retrievedBrokerDownload.BuildName,
          ReleaseLevel = retrievedBrokerDownload.ReleaseLevel,
          IsAddOn = retrievedBrokerDownload.IsAddOn,
          IsSingleInstallOnly = retrievedBrokerDownload.IsSingleInstallOnly,
          IsToxic = retrievedBrokerDownload.IsToxic,
          CanAutoInstall = retrievedBrokerDownload.CanAutoInstall,
          Uri = retrievedBrokerDownload.Uri,
          Maintenance = retrievedBrokerDownload.Maintenance,
          IsUserSpecificDownload = isUserSpecific,
          Id = retrievedBrokerDownload.Id,
          ApplicationIds = retrievedBrokerDownload.ApplicationIds,
          GlobalId = retrievedBrokerDownload.GlobalId,
          IconUri = retrievedBrokerDownload.IconUri,
          Dependencies = retrievedBrokerDownload.Dependencies,
          LastModifiedTime = retrievedBrokerDownload.LastModifiedTime,
          Created = retrievedBrokerDownload.Created,
        };
        downloadDTOs.Add(new MilarexDownloadInfoInstance(retrievedDownload));
      }

      return downloadDTOs;
    }

    /// <inheritdoc/>
    public Task<IMilarexDownloadInfoFull?> GetFullDownloadInfoFromDownload(int sessionId, string downloadUri)
    {
      return Task.Factory.StartNew<IMilarexDownloadInfoFull?>(() =>
      {
        var retrievedDownload = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetFullDownloadInfoFromDownload(_processID, sessionId, downloadUri);
        }, "GetFullDownloadInfoFromDownload");

        return ToMilarexDownload(sessionId, retrievedDownload);
      });
    }

    /// <inheritdoc/>
    public Task<IMilarexDownloadInfoFull?> GetFullDownloadInfoFromDownload(int sessionId, GetFullDownloadInfoFromDownloadParameters parameters)
    {
      return Task.Factory.StartNew<IMilarexDownloadInfoFull?>(() =>
      {
        try
        {
          var retrievedDownload = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetFullDownloadInfoFromDownload(_processID, sessionId, parameters);
          }, "GetFullDownloadInfoFromDownload");

          return ToMilarexDownload(sessionId, retrievedDownload);
        }
        catch (NotSupportedException)
        {
          return GetFullDownloadInfoFromDownload(sessionId, parameters.DownloadUri).Result;
        }
      });
    }

    private IMilarexDownloadInfoFull? ToMilarexDownload(int sessionId, BrokerDownloadInfoFull? retrievedDownload)
    {
      if (retrievedDownload == null)
      {
        return null;
      }

      var retrievedFullDownload = new MilarexDownloadInfoFull(this, _log, sessionId)
      {
        ForBuildId = retrievedDownload.ForBuildId,
        Name = retrievedDownload.Name,
        ProductFamily = retrievedDownload.ProductFamily,
        DevelopmentStream = retrievedDownload.DevelopmentStream,
        VersionNumber = retrievedDownload.VersionNumber,
        VersionName = retrievedDownload.VersionName,
        BuildId = retrievedDownload.BuildId,
        BuildName = retrievedDownload.BuildName,
        ReleaseLevel = retrievedDownload.ReleaseLevel,
        IsAddOn = retrievedDownload.IsAddOn,
        IsSingleInstallOnly = retrievedDownload.IsSingleInstallOnly,
        IsToxic = retrievedDownload.IsToxic,
        CanAutoInstall = retrievedDownload.CanAutoInstall,
        Uri = retrievedDownload.Uri,
        Maintenance = retrievedDownload.Maintenance,
        IsUserSpecificDownload = retrievedDownload.IsUserSpecificDownload,
        Id = retrievedDownload.Id,
        ApplicationIds = retrievedDownload.ApplicationIds,
        GlobalId = retrievedDownload.GlobalId,
        IconUri = retrievedDownload.IconUri,
        Description = retrievedDownload.Description,
        Dependencies = retrievedDownload.Dependencies,
        LastModifiedTime = retrievedDownload.LastModifiedTime,
        Created = retrievedDownload.Created,
        JoseManifest = retrievedDownload.JoseManifest,
        DownloadAccessUri = retrievedDownload.DownloadAccessUri,
        DownloadFileMd5 = retrievedDownload.DownloadFileMd5,
        DownloadFileSha512 = retrievedDownload.DownloadFileSha512,
        DownloadSizeInBytes = retrievedDownload.DownloadSizeInBytes,
        InstallScriptAccessUri = retrievedDownload.InstallScriptAccessUri,
        InstallScriptMd5 = retrievedDownload.InstallScriptMd5,
        InstallScriptSha512 = retrievedDownload.InstallScriptSha512,
        InstallScriptSizeInBytes = retrievedDownload.InstallScriptSizeInBytes,
        CompatibilityCheckerAccessUri = retrievedDownload.CompatibilityCheckerAccessUri,
        CompatibilityCheckerSizeInBytes = retrievedDownload.CompatibilityCheckerSizeInBytes,
        CompatibilityCheckerSha512 = retrievedDownload.CompatibilityCheckerSha512,
      };


      return new MilarexDownloadInfoFullInstance(retrievedFullDownload);
    }

    /// <inheritdoc/>
    public Task<IMilarexDownloadRules?> GetDownloadRules(int sessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        var downloadRules = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetDownloadRules(_processID, sessionId);
        }, "GetDownloadRules");
        return ToMilarexDownloadRules(downloadRules);
      });
    }

    /// <inheritdoc/>
    public Task<IMilarexDownloadRules?> GetDownloadRules(int sessionId, GetDownloadRulesParameters parameters)
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
          var downloadRules = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetDownloadRules(_processID, sessionId, parameters);
          }, "GetDownloadRules");
          return ToMilarexDownloadRules(downloadRules);
        }
        catch(NotSupportedException)
        {
          return GetDownloadRules(sessionId).Result;
        }
      });
    }

    private IMilarexDownloadRules? ToMilarexDownloadRules(BrokerDownloadRules? rules)
    {
      if (rules == null)
      {
        return null;
      }

      var downloadRules = new MilarexDownloadRules(this, _log)
      {
        DownloadsEnabled = rules.DownloadsEnable,
        DownloadSpecialBuilds = rules.DownloadSpecialBuilds,
      };

      return new MilarexDownloadRulesInstance(downloadRules);
    }

    /// <inheritdoc/>
    public Task<string?> GetRedirectDownloadUri(int sessionId, string downloadUri)
    {
      if(string.IsNullOrEmpty(downloadUri))
      {
        return Task.FromResult<string?>(null);
      }

      return Task.Factory.StartNew(() =>
      {
        // An empty string from the broker is turned into null, so that callers need only one check
        // for "no redirect".
        var redirectDownloadUri = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetRedirectDownloadUri(_processID, sessionId, downloadUri);
        }, "GetRedirectDownloadUri");
        if (string.IsNullOrEmpty(redirectDownloadUri))
        {
          return null;
        }
        return redirectDownloadUri;
      });
    }

    /// <inheritdoc/>
    public Task<string?> GetRedirectDownloadUri(int sessionId, GetRedirectDownloadUriParameters parameters)
    {
      if (string.IsNullOrEmpty(parameters.DownloadUri))
      {
        return Task.FromResult<string?>(null);
      }

      return Task.Factory.StartNew(() =>
      {
        try
        {
          var redirectDownloadUri = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetRedirectDownloadUri(_processID, sessionId, parameters);
          }, "GetRedirectDownloadUri");
          if (string.IsNullOrEmpty(redirectDownloadUri))
          {
            return null;
          }
          return redirectDownloadUri;
        }
        catch(NotSupportedException)
        {
          return GetRedirectDownloadUri(sessionId, parameters.DownloadUri).Result;
        }
      });
    }

    /// <inheritdoc/>
    public Task<List<MilarexGenericService>?> GetGenericServices(int sessionId)
    {
      return Task.Factory.StartNew<List<MilarexGenericService>?>(() =>
      {
        var brokerGenericServices = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetGenericServices(_processID, sessionId);
        }, "GetGenericServices");

        return brokerGenericServices?.ToMilarexGenericServiceList();
      });
    }

    /// <inheritdoc/>
    public Task<List<MilarexGenericService>?> GetGenericServices(int sessionId, GetServicesParameters parameters)
    {
      return Task.Factory.StartNew<List<MilarexGenericService>?>(() =>
      {
        try
        {
          var brokerGenericServices = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetGenericServices(_processID, sessionId, parameters);
          }, "GetGenericServices");

          return brokerGenericServices?.ToMilarexGenericServiceList();
        }
        catch(NotSupportedException)
        {
          return GetGenericServices(sessionId).Result;
        }
      });
    }

    /// <inheritdoc/>
    public Task<MilarexGenericServiceToken?> GetGenericServiceToken(int sessionId, string serviceName, TimeSpan requestedDuration)
    {
      return Task.Factory.StartNew<MilarexGenericServiceToken?>(() =>
      {
        var brokerGenericServiceToken = CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetGenericServiceToken(_processID, sessionId, serviceName, requestedDuration);
        }, "GetGenericServiceToken");

        return brokerGenericServiceToken?.ToMilarexGenericServiceToken();
      });
    }

    /// <inheritdoc/>
    public Task<MilarexGenericServiceToken?> GetGenericServiceToken(int sessionId, GetServiceTokenParameters parameters)
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
          var brokerGenericServiceToken = CallServiceTaskWithFailureRecovery(() =>
          {
            return _serviceInterface.GetGenericServiceToken(_processID, sessionId, parameters);
          }, "GetGenericServiceToken");

          return brokerGenericServiceToken?.ToMilarexGenericServiceToken();
        }
        catch (NotSupportedException)
        {
          return GetGenericServiceToken(sessionId, parameters.ServiceName, parameters.RequestedDuration).Result;
        }
      });
    }

    /// <inheritdoc/>
    public Task<MilarexAccountLinks?> GetMilarexAccountLinks(int sessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetMilarexAccountLinks(_processID, sessionId);
        }, "GetMilarexAccountLinks");
      });
    }

    public Task<MilarexPolicyLinks?> GetMilarexPolicyLinks(int sessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetMilarexPolicyLinks(_processID, sessionId);
        }, "GetMilarexPolicyLinks");
      });
    }

    /// <inheritdoc/>
    public DateTimeOffset GetServerTime()
    {
      // This runs synchronously on the calling thread, unlike the task-based members.
      return CallServiceTaskWithFailureRecovery(() =>
      {
        return _serviceInterface.GetServerTime();
      }, "GetServerTime");
    }

    /// <inheritdoc/>
    public Task StartWorkbenchSession()
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.StartWorkbenchSession(_processID);
        }, "StartWorkbenchSession");
      });
    }

    /// <inheritdoc/>
    public Task<IReadOnlyList<int>?> GetWorkbenchSessionIds()
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetWorkbenchProcessIds();
        }, "GetWorkbenchProcessIds");
      });
    }

    /// <inheritdoc/>
    public Task<IMilarexAccountWorkbenchRemoteApplicationInstance?> GetActiveApplication(int workbenchSessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        // Workbench calls take the workbench session ID instead of this process's ID.
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetActiveApplication(workbenchSessionId);
        }, "GetActiveApplication");
      });

    }

    /// <inheritdoc/>
    public Task<List<IMilarexAccountWorkbenchRemoteApplicationInstance>?> GetRunningApplications(int workbenchSessionId)
    {
      return Task.Factory.StartNew(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetRunningApplications(workbenchSessionId);
        }, "GetRunningApplications");
      });

    }

    /// <inheritdoc/>
    public Task SetActiveApplication(int workbenchSessionId, IMilarexAccountWorkbenchRemoteApplicationInstance application)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.SetActiveApplication(workbenchSessionId, application);
        }, "SetActiveApplication");
      });
    }

    /// <inheritdoc/>
    public Task SetRunningApplications(int workbenchSessionId, IReadOnlyList<IMilarexAccountWorkbenchRemoteApplicationInstance> applications)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.SetRunningApplications(workbenchSessionId, applications);
        }, "SetRunningApplications");
      });
    }

    /// <inheritdoc/>
    public Task SendMessageToSession(int workbenchSessionId, string message, IMessageContext? context)
    {
      return Task.Factory.StartNew(() =>
      {
        CallServiceTaskWithFailureRecoveryVoidReturn(() =>
        {
          _serviceInterface.SendMessageToSession(workbenchSessionId, message, context);
        }, "SendMessageToSession");
      });
    }

    /// <inheritdoc/>
    public bool ValidateCallbackConnection()
    {
      // The broker can call this to confirm that the callback channel to this process still works.
      return true;
    }

    /// <inheritdoc/>
    public int GetAPIVersion()
    {
      // The version of the callback interface this connector implements.
      return 1;
    }

    /// <inheritdoc/>
    public void NotifyEvent(ServiceCallbackEventType type, object? eventArgs)
    {
      try
      {
        switch (type)
        {
          case ServiceCallbackEventType.ServerAvailable:
            // The payload type depends on the event type. A mismatched payload makes the cast
            // throw, and the catch below logs it instead of letting the exception reach the
            // broker's callback.
            NotifyServerAvailabilityChanged((bool)eventArgs!);
            break;
          case ServiceCallbackEventType.LicenseSourcesUpdated:
            NotifyLicenseSourcesUpdated();
            break;
          case ServiceCallbackEventType.BorrowedLicensesUpdated:
            NotifyBorrowedLicensesUpdated();
            break;
          case ServiceCallbackEventType.SavedSelectionsChanged:
            NotifySavedSelectionsChanged();
            break;
          case ServiceCallbackEventType.CurrentTransientLicensesUpdated:
            NotifyCurrentTransientLicensesUpdated();
            break;
          case ServiceCallbackEventType.LicenseSessionUpdated:
            NotifyLicenseSessionUpdated((LicenseSessionUpdatedStruct)eventArgs!);
            break;
          case ServiceCallbackEventType.LicenseSessionRenewFailed:
            NotifyLicenseSessionRenewFailed((int)eventArgs!);
            break;
          case ServiceCallbackEventType.LicenseSessionSuspended:
            NotifyLicenseSessionSuspended((int)eventArgs!);
            break;
          case ServiceCallbackEventType.LicenseSessionResumed:
            NotifyLicenseSessionResumed((int)eventArgs!);
            break;
          case ServiceCallbackEventType.LicenseSessionExpired:
            NotifyLicenseSessionExpired((int)eventArgs!);
            break;
          case ServiceCallbackEventType.LicenseSessionRevoked:
            NotifyLicenseSessionRevoked((int)eventArgs!);
            break;
          case ServiceCallbackEventType.LicenseSessionInvalid:
            NotifyLicenseSessionInvalid((int)eventArgs!);
            break;
          case ServiceCallbackEventType.EntitlementsUpdated:
            NotifyEntitlementsUpdated((int)eventArgs!);
            break;
          case ServiceCallbackEventType.SessionFaulted:
            NotifySessionFaulted((int)eventArgs!);
            break;
          case ServiceCallbackEventType.TargetSessionWithMonikerMessage:
            NotifyTargetSessionWithMonikerMessage((NotifyMessageInformation)eventArgs!);
            break;
          default:
            _log.Trace($"Received notification from Milarex Account with event of type \"{type}\", which " +
              $"could not be determined");
            break;
        }
      }
      catch (Exception ex)
      {
        // Exceptions are never passed back to the broker, so one faulty handler cannot fault the
        // callback channel.
        _log.Error(ex, $"Failed to deserialise notification event of type \"{type}\" from Milarex Account");
      }
    }

    private void NotifyServerAvailabilityChanged(bool serverAvailability)
    {
      ServerAvailable = serverAvailability;
    }

    private void NotifyLicenseSourcesUpdated()
    {
      // Raise an event on all of the open MilarexAccountSessions.
      List<MilarexAccountSession> liveSessions;
      lock (_accessMutex)
      {
        liveSessions = _sessions.Select(x => x.Target as MilarexAccountSession).Where(x => x != null).ToList();
      }
      foreach (MilarexAccountSession session in liveSessions)
      {
        session.NotifyLicenseSourcesChanged();
      }
    }

    private void NotifyBorrowedLicensesUpdated()
    {
      // Raise an event on all of the open MilarexAccountSessions.
      List<MilarexAccountSession> liveSessions;
      lock (_accessMutex)
      {
        liveSessions = _sessions.Select(x => x.Target as MilarexAccountSession).Where(x => x != null).ToList();
      }
      foreach (MilarexAccountSession session in liveSessions)
      {
        session.NotifyBorrowedLicensesChanged();
      }
    }

    private void NotifySavedSelectionsChanged()
    {
      // Raise an event on all of the open MilarexAccountSessions.
      List<MilarexAccountSession> liveSessions;
      lock (_accessMutex)
      {
        liveSessions = _sessions.Select(x => x.Target as MilarexAccountSession).Where(x => x != null).ToList();
      }
      foreach (MilarexAccountSession session in liveSessions)
      {
        session.NotifySavedProductLicenseSelectionsChanged();
      }
    }

    private void NotifyCurrentTransientLicensesUpdated()
    {
      // Raise an event on all of the open MilarexAccountSessions.
      List<MilarexAccountSession> liveSessions;
      lock (_accessMutex)
      {
        liveSessions = _sessions.Select(x => x.Target as MilarexAccountSession).Where(x => x != null).ToList();
      }
      foreach (MilarexAccountSession session in liveSessions)
      {
        session.NotifyCurrentTransientLicensesUpdated();
      }
    }

    private void NotifyLicenseSessionUpdated(LicenseSessionUpdatedStruct newLicenseSessionInfo)
    {
      // Find the relevant license session.
      MilarexAccountLicenseSession? session = GetLicenseSession(newLicenseSessionInfo.LicenseSessionID);
      session?.RaiseEventLicenseUpdated(newLicenseSessionInfo.NewLicenseInfo);
    }

    private void NotifyLicenseSessionRenewFailed(int licenseSessionID)
    {
      // Find the relevant license session.
      MilarexAccountLicenseSession? session = GetLicenseSession(licenseSessionID);
      session?.RaiseEventLicenseRenewFailed();
    }

    private void NotifyLicenseSessionSuspended(int licenseSessionID)
    {
      // Find the relevant license session.
      MilarexAccountLicenseSession? session = GetLicenseSession(licenseSessionID);
      session?.RaiseEventLicenseSuspended();
    }

    private void NotifyLicenseSessionResumed(int licenseSessionID)
    {
      // Find the relevant license session.
      MilarexAccountLicenseSession? session = GetLicenseSession(licenseSessionID);
      session?.RaiseEventLicenseResumed();
    }

    private void NotifyLicenseSessionExpired(int licenseSessionID)
    {
      // Find the relevant license session.
      MilarexAccountLicenseSession? session = GetLicenseSession(licenseSessionID);
      session?.RaiseEventLicenseExpired();
    }

    private void NotifyLicenseSessionRevoked(int licenseSessionID)
    {
      // Find the relevant license session.
      MilarexAccountLicenseSession? session = GetLicenseSession(licenseSessionID);
      session?.RaiseEventLicenseRevoked();
    }

    private void NotifyLicenseSessionInvalid(int licenseSessionID)
    {
      _log.Trace($"NotifyLicenseSessionInvalid for {licenseSessionID}");
      // Find the relevant license session.
      MilarexAccountLicenseSession? session = GetLicenseSession(licenseSessionID);
      session?.RaiseEventLicenseInvalid();
    }

    /// <summary>
    /// Looks for the license session with the provided ID and returns it if it exists.
    /// </summary>
    /// <param name="licenseSessionID">The ID of the license session to lookup.</param>
    /// <returns>The license session with the provided ID, or null if one could not be found.</returns>
    private MilarexAccountLicenseSession? GetLicenseSession(int licenseSessionID)
    {
      lock (_accessMutex)
      {
        if (!_licenseSessions.TryGetValue(licenseSessionID, out var session))
        {
          return null;
        }
        return session;
      }
    }

    private void NotifyEntitlementsUpdated(int sessionId)
    {
      // Raise an event on matching MilarexAccountSessions.
      List<MilarexAccountSession> liveSessions;
      lock (_accessMutex)
      {
        // Matching refers to the same Code instance.
        liveSessions = _sessions.Select(x => x.Target as MilarexAccountSession).Where(x => x != null && x.SessionID == sessionId).ToList();
      }
      foreach (MilarexAccountSession session in liveSessions)
      {
        session.NotifyEntitlementsChanged();
      }
    }

    private void NotifySessionFaulted(int sessionId)
    {
      // Raise an event on matching MilarexAccountSessions.
      List<MilarexAccountSession> liveSessions;
      lock (_accessMutex)
      {
        // Matching refers to the same Code instance.
        liveSessions = _sessions.Select(x => x.Target as MilarexAccountSession).Where(x => x != null && x.SessionID == sessionId).ToList();
      }
      foreach (MilarexAccountSession session in liveSessions)
      {
        session.NotifySessionFaulted();
      }
    }

    private void NotifyTargetSessionWithMonikerMessage(NotifyMessageInformation eventArgs)
    {
      // Retrieve a MilarexAccountSession.
      MilarexAccountSession? session = null;
      lock (_accessMutex)
      {
        // Matching refers to the same Code instance.
        session = _sessions.Select(x => x.Target as MilarexAccountSession).FirstOrDefault(x => x != null);
      }
      session?.WorkbenchSessionManager.SendMessageToSession(Process.GetCurrentProcess().Id, eventArgs.Message, eventArgs.Context);
    }
    #endregion

    #region Connection management
    /// <summary>
    /// Connects this process to the broker service if it isn't already connected and creates the
    /// service interface ready for use in the <see cref="_serviceInterface"/> variable.
    /// </summary>
    /// <param name="createdProcess">The created process. Null if none was created.</param>
    public bool ConnectToBroker(out Process? createdProcess)
    {
      Process? brokerProcess = null;
      createdProcess = null;

      // Check if we are already connected to the service.
      bool serviceConnected = false;

      // Multiple threads could call ConnectToTheBroker at the same time. Take responsibility of connection and
      // keep track of what others are doing so they know what to do.
      bool takenResponsibility = false;
      // Only one thread performs the connection. The others wait on the event and then loop to
      // re-read _connectedToBroker. A waiter whose owner failed finds neither flag set and takes
      // responsibility itself on its next pass.
      while (!serviceConnected && !takenResponsibility)
      {
        lock (_accessMutex)
        {
          serviceConnected = _connectedToBroker;

          // Another thread on the same process has successfully connected to the service.
          if (serviceConnected)
            continue;

          // Assume responsibility for connection to the broker service and flag that it is being attempted.
          if (!_brokerConnectionInProgress)
          {
            takenResponsibility = true;
            _brokerConnectionInProgress = true;
            // The event must be reset inside the lock, together with setting the in-progress flag.
            // Otherwise a waiter could pass through WaitOne before the attempt has really started.
            _brokerConnectionAttemptComplete.Reset();
            continue;
          }
        }

        // Another thread is attempting to connect to the service, wait for it to finish and then do what it achieved.
        _brokerConnectionAttemptComplete.WaitOne();
      }
      if (serviceConnected)
      {
        // Another thread has connected to the service on this thread's behalf.
        return true;
      }

      // Get the user and host names which identify the broker service for this user.
      string userName = WindowsIdentity.GetCurrent().Name.Split('\\').Last();
      string hostName = Dns.GetHostName();

      // Open a connection between this Milarex account session and the interface to the service.
      var connectionBinding = ChannelBinding.Create(ConnectionType.NamedPipes);

      var brokerServiceUri = new Uri($"net.pipe://{hostName}/MilarexAccountBroker/{userName}/BrokerService");

      // In case the service is flaky after attempting to start it.
      var brokerAttemptTimeout = TimeSpan.FromMilliseconds(BrokerConnectionTimeout.TotalMilliseconds / 3.0);

      IMilarexAccountService? serviceInterface = null;
      bool connectedToBroker = false;

      // Give up on connecting once the broker connection timeout has elapsed.
      Stopwatch waitStopwatch = Stopwatch.StartNew();

      // If at the first attempt the named semaphore isn't found, we will start the broker and retry.
      while (!connectedToBroker && waitStopwatch.Elapsed < BrokerConnectionTimeout)
      {
        // Check if the MilarexAccountBroker process exists before attempting to connect via the remote interface.
        bool userSemaphoreOpened = false;
        try
        {
          // The named semaphore is how the broker's presence is detected for this user. If it
          // exists, the broker is taken to be running and no new process is launched. The handle
          // is disposed at once because only its existence matters here.
          if (Semaphore.TryOpenExisting($"MilarexAccountBroker.Running.{userName}", out Semaphore userRunning))
          {
            userSemaphoreOpened = true;
            userRunning.Dispose();
          }
        }
        catch (Exception ex)
        {
          _log.Error(ex, $"Exception when attempting to open running semaphore with name " +
            $"\"MilarexAccountBroker.Running.{userName}\"");
        }
        // If the broker does not appear to be running, start it.
        if (!userSemaphoreOpened)
        {
          // Recreate the broker Process object when it is required again because the service wont start twice.
          _log.Trace($"Milarex Account Broker doesn't seem to be running. Launching broker process.");
          // A fresh Process object is created on each loop pass that finds no broker, because a
          // Process instance that has already been started cannot be started again.
          brokerProcess = new Process();
          brokerProcess.StartInfo.WorkingDirectory = _milarexAccountServicesInstallDir;
          brokerProcess.StartInfo.FileName = Path.Combine(_milarexAccountServicesInstallDir, MilarexAccountBrokerProcessFileName);
          brokerProcess.StartInfo.Arguments = $"\"{userName}\"";
          if (!string.IsNullOrEmpty(_milarexAccountServerAddressOverride))
          {
            brokerProcess.StartInfo.Arguments += $" placeholder {_milarexAccountServerAddressOverride}";
          }
          brokerProcess.StartInfo.UseShellExecute = true;

          bool started = false;
          try
          {
            started = brokerProcess.Start();
          }
          catch (Exception ex)
          {
            _log.Trace(ex, $"Exception when attempting to launch broker process!");
          }
          if (!started)
          {
            _log.Error($"Failed to start broker process with path \"{brokerProcess.StartInfo.FileName}\".");
            // A launch failure ends the loop at once instead of retrying until the timeout,
            // because without the executable no later attempt can succeed.
            break;
          }
        }

        // The process is now running.
        if (!CreateServiceInterface(brokerServiceUri, connectionBinding, out serviceInterface,
          callbackInterface: this, connectionTimeout: brokerAttemptTimeout))
        {
          _log.Trace($"Failed to connect to the broker service with URI \"{brokerServiceUri}\"");
          // A failed attempt loops back to the semaphore check, so a broker that died meanwhile is
          // relaunched. The loop ends only on success, on a launch failure, or once
          // BrokerConnectionTimeout has elapsed in total.
          continue;
        }

        // Register for communication faulted events on the interface.
        IClientChannel? serviceChannel = serviceInterface as IClientChannel;
        // A channel that is not an IClientChannel cannot report faults, so it is discarded and the
        // loop tries again.
        if (serviceChannel == null)
        {
          _log.Trace("Failed to cast service interface to IClientChannel");
          DestroyServiceInterface(serviceInterface);
          continue;
        }
        // A faulted channel starts the reconnection path. The handler captures this particular
        // channel, so a later fault on an old channel still triggers a reconnect attempt.
        serviceChannel.Faulted += (object? sender, EventArgs e) => { HandleBrokerConnectionFaulted(serviceChannel); };

        // Broker service connection success!
        connectedToBroker = true;
        break;
      }

      // The outcome is published under the lock before the event is set, so that released waiters
      // read the final _connectedToBroker. On failure _serviceInterface becomes null.
      lock (_accessMutex)
      {
        _connectedToBroker = connectedToBroker;
        _brokerConnectionInProgress = false;
        // The count grows on every completed attempt, successful or not. ReconnectToBroker
        // compares it with a snapshot to detect that another thread has reconnected since it
        // began.
        ++_brokerConnectionCount;
        _brokerConnectionAttemptComplete.Set();

        _serviceInterface = serviceInterface!;
      }

      if (connectedToBroker)
      {
        // Server availability is refreshed on a separate task, so that ConnectToBroker, which may
        // itself run inside a retry or reconnect, does not block on a further broker call.
        // Exceptions are only logged.
        Task.Factory.StartNew(() =>
        {
          _log.Trace("Updating server availability");
          try
          {
            ServerAvailable = _serviceInterface.IsMilarexAccountServerAvailable();
          }
          catch (Exception ex)
          {
            _log.Error(ex, $"Exception on call to {nameof(IMilarexAccountService.IsMilarexAccountServerAvailable)}.");
          }
        });
      }

      if (!connectedToBroker)
      {
        _log.Error("Failed to connect to the Milarex Account broker service");
        return false;
      }

      // Broker is connected!
      createdProcess = brokerProcess;
      return true;
    }

    private void HandleBrokerConnectionFaulted(IClientChannel clientChannel)
    {
      // Attempt to reconnect to the broker service.
      _log.Trace("Connection to broker service faulted. Attempting to reconnect.");
      // Failure here is only logged. Each later service call checks the connection again and tries
      // to reconnect itself.
      if (!ReconnectToBroker())
      {
        // If we can't reconnect it is possible that the user account has been logged off/locked/idle.
        // The sessions will be restored when the user performs an action provided that the service has also
        // restarted.
        _log.Critical("Failed to reconnect to broker after the service connection faulted.");
      }
    }

    /// <summary>
    /// Creates a new connection to the Milarex Account Broker service and reinstates this session.
    /// </summary>
    private bool ReconnectToBroker()
    {
      // Check if we are already connected to the service.
      bool takenResponsibility = false;
      // The connection count is captured on the first pass only. A later pass then sees whether
      // some other thread completed a new, successful connection while this thread waited, and if
      // so returns without reconnecting again.
      int? brokerConnectionCount = null;
      while (!takenResponsibility)
      {
        lock (_accessMutex)
        {
          // Record the connection count at the start of the attempt.
          if (!brokerConnectionCount.HasValue)
          {
            brokerConnectionCount = _brokerConnectionCount;
          }

          // Another thread on the same process has successfully connected to the service.
          if (_connectedToBroker && brokerConnectionCount.Value != _brokerConnectionCount)
          {
            return true;
          }

          // Assume responsibility for reconnection to the broker service and flag that it is being attempted.
          if (!_brokerReconnectionInProgress)
          {
            takenResponsibility = true;
            _brokerReconnectionInProgress = true;
            _brokerReconnectionAttemptComplete.Reset();
            continue;
          }
        }

        // Another thread is attempting to reinstate the service connection, wait for it to finish.
        _brokerReconnectionAttemptComplete.WaitOne();
      }

      // Disconnect from the broker in case any session is in a faulted state.
      _log.Trace($"Attempting to reconnect to broker");
      // The old connection is torn down with serviceFaulted set to true. This skips the
      // DisconnectAllSessionsForProcess call and the Close call, which would fail or block on a
      // dead channel. The disconnect must come first so that ConnectToBroker sees
      // _connectedToBroker as false and really builds a new channel.
      DisconnectFromBroker(true);

      // Try and reconnect to the Milarex Account Broker service.
      bool reconnected = ConnectToBroker(out Process? unused);

      // Restore sessions on this process if reconnected.
      if (reconnected)
      {
        _log.Trace($"Restoring sessions with broker");
        try
        {
          // After a reconnect, the broker is asked to restore this process's sessions, so that the
          // existing session IDs held by callers stay usable. A failure here is only logged and
          // does not make the reconnect fail.
          _serviceInterface.ReconnectSessionsForProcess(_processID);
        }
        catch (Exception ex)
        {
          _log.Error(ex, $"Exception on call to {nameof(_serviceInterface.ReconnectSessionsForProcess)}.");
        }
      }

      // Re-register the Workbench session.
      if(reconnected && LocalWorkbenchSession is { } workbenchSession)
      {
        _log.Trace($"Re-registering Workbench sessions with broker");
        try
        {
          _serviceInterface.StartWorkbenchSession(_processID);
          _serviceInterface.SetRunningApplications(_processID, workbenchSession.RunningApplications);
          _serviceInterface.SetActiveApplication(_processID, workbenchSession.ActiveApplication);
        }
        catch (Exception ex)
        {
          _log.Error(ex, $"Exception on attempt to re-register Workbench session.");
        }
      }

      // The reconnection flag and event are cleared even when reconnection failed, so that waiting
      // threads are released and can try again themselves.
      lock (_accessMutex)
      {
        _brokerReconnectionInProgress = false;
        _brokerReconnectionAttemptComplete.Set();
      }

      if (reconnected)
      {
        _log.Trace($"Successfully reconnected to broker");
        return true;
      }

      // Failed to reconnect to the Milarex Account Broker service.
      _log.Trace($"Failed to reconnected to broker");
      return false;
    }

    /// <summary>
    /// Check if there is a connection attempt in progress. If there is wait until the attempt is complete.
    /// </summary>
    /// <returns>True if connected to the broker once no attempt is in progress.</returns>
    private bool WaitForBrokerConnectionComplete()
    {
      bool connected = false;

      bool complete = false;
      // The loop waits on both events, because a connect and a reconnect may overlap. It re-checks
      // both flags under the lock until neither is set, and only then reports the connection
      // state.
      while (!complete)
      {
        lock (_accessMutex)
        {
          connected = _connectedToBroker;
          if (!_brokerConnectionInProgress && !_brokerReconnectionInProgress)
          {
            complete = true;
            continue;
          }
        }

        // Wait for the reconnection and connection attempts in progress to finish.
        _brokerReconnectionAttemptComplete.WaitOne();
        _brokerConnectionAttemptComplete.WaitOne();
      }

      return connected;
    }

    /// <summary>
    /// Closes the connection to the Milarex Account Broker service.
    /// </summary>
    public void DisconnectFromBroker()
    {
      DisconnectFromBroker(false);
    }

    /// <summary>
    /// Closes the connection to the Milarex Account Broker service. </br>
    /// </summary>
    /// <remarks>
    /// This method can be called if the connection has suffered a failure which will lead to the Close method failing.
    /// </remarks>
    /// <param name="serviceFaulted">True if the service channel has faulted.</param>
    public void DisconnectFromBroker(bool serviceFaulted)
    {
      bool disconnectionNeeded = true;

      // Check if we are already disconnected from the service.
      bool takenResponsibility = false;
      IMilarexAccountService? serviceInterface = null;
      while (disconnectionNeeded && !takenResponsibility)
      {
        lock (_accessMutex)
        {
          // A disconnect is still needed while another thread's disconnect is running, so this
          // thread waits on it instead of returning early. After the wait, the loop re-reads the
          // state.
          disconnectionNeeded = _connectedToBroker || _brokerDisconnectionInProgress;

          // Already disconnected from the service and it is not currently being disconnected.
          if (!disconnectionNeeded)
            continue;

          // Assume responsibility for disconnection from the broker service and flag that it is being attempted.
          if (!_brokerDisconnectionInProgress)
          {
            takenResponsibility = true;
            _brokerDisconnectionInProgress = true;
            _brokerDisconnectionAttemptComplete.Reset();
            // The shared state is cleared inside the lock before any call to the broker. From this
            // point new calls see the connector as disconnected, while the captured interface is
            // closed outside the lock.
            _connectedToBroker = false;
            serviceInterface = _serviceInterface;
            // Until a new connection is made, _serviceInterface is null. Calls made through it in
            // the meantime fail and go through the retry handling.
            _serviceInterface = null!; // Broker connection no longer validated.
            continue;
          }
        }

        // Another thread is attempting to disconnect to the service, wait for it to finish and then skip to the next step.
        _brokerDisconnectionAttemptComplete.WaitOne();
      }
      if (!disconnectionNeeded)
      {
        // Another thread has disconnected from the service on this thread's behalf, or the service was already disconnected.
        return;
      }

      // Signal all sessions on this process to disconnect from the broker.
      // This must be done here as there may be multiple sessions and they all need to be disconnected.
      if (!serviceFaulted)
      {
        try
        {
          // This runs before the channel is closed, because the broker must be told to drop this
          // process's sessions while the channel can still carry the call.
          serviceInterface!.DisconnectAllSessionsForProcess(_processID);
        }
        catch (Exception ex)
        {
          _log.Error(ex, $"Exception on {nameof(serviceInterface.DisconnectAllSessionsForProcess)} within {nameof(DisconnectFromBroker)}.");
        }
      }

      // Close the pipe connection to the WebAccountService.
      if (!serviceFaulted)
        DestroyServiceInterface(serviceInterface);

      lock (_accessMutex)
      {
        _brokerDisconnectionInProgress = false;
        _brokerDisconnectionAttemptComplete.Set();
      }
    }

    /// <summary>
    /// Creates an interface to a remote object based upon what type of connection has been specified.
    /// </summary>
    /// <param name="serviceUri">
    /// Uri of the service to connect to.
    /// </param>
    /// <param name="channelBinding">Channel binding to bridge the interface with.</param>
    /// <param name="remoteInterface">Created interface to the remote object.</param>
    /// <param name="callbackInterface">
    /// Client-side implementation of the <see cref="IMilarexAccountServiceCallbackInterface"/> interface on which the service will make callbacks.
    /// </param>
    /// <param name="connectionTimeout">
    /// The time to allow for retrying the connection when the service endpoint is not yet available.
    /// Null for no retries.
    /// </param>
    private bool CreateServiceInterface(Uri serviceUri, Binding channelBinding, out IMilarexAccountService? remoteInterface,
      object? callbackInterface = null, TimeSpan? connectionTimeout = null)
    {
      remoteInterface = null;
      var remoteAddress = new EndpointAddress(serviceUri);
      _log.Trace($"Connecting to service : {serviceUri}");

      // Keep track of how long this take so we can apply timeouts if and when needed.
      var timerSpan = new Stopwatch();
      timerSpan.Start();

      bool serviceValidated = false;
      IClientChannel? clientChannel = null;

      // The loop repeats only when CreateChannel times out, or when validation finds no endpoint
      // while time is left within connectionTimeout. With a null connectionTimeout, either case
      // returns false on the first pass.
      while (!serviceValidated)
      {
        try
        {
          // Create the channel factory to the service.
          ChannelFactory<IMilarexAccountService> channelFactory;
          if (callbackInterface != null)
          {
            channelFactory = new DuplexChannelFactory<IMilarexAccountService>(callbackInterface, channelBinding);
          }
          else
          {
            channelFactory = new ChannelFactory<IMilarexAccountService>(channelBinding);
          }

          // Behaviours must be set on the endpoint before CreateChannel is called, because the
          // factory reads them when the first channel is created.
          ServiceEndpoint endpoint = channelFactory.Endpoint;

          // Add serializers which understand unknown serialized objects.
          // Without this change, the MilarexAccountService class will throw SerializationException errors when sending
          // unknown serialized objects to the user interface. These object types will change when extending the service functionality.
          foreach (OperationDescription operation in endpoint.Contract.Operations)
          {
            DataContractSerializerOperationBehavior dataContractBehavior =
              operation.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
            // The serializer behaviour is created when it is missing, so that every operation gets
            // the resolver.
            if (dataContractBehavior == null)
            {
              dataContractBehavior = new DataContractSerializerOperationBehavior(operation);
              operation.Behaviors.Add(dataContractBehavior);
            }
            dataContractBehavior.DataContractResolver = new UnexpectedDataTypeResolver();
            dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
          }

          if (endpoint.Contract.CallbackContractType != null)
          {
            // Ensure that callback calls are being performed in a multi-threaded fashion.
            CallbackBehaviorAttribute callbackBehavior = endpoint.Behaviors.Find<CallbackBehaviorAttribute>();
            if (callbackBehavior == null)
            {
              callbackBehavior = new CallbackBehaviorAttribute();
              endpoint.Behaviors.Add(callbackBehavior);
            }
            // Callbacks must be allowed to run concurrently. NotifyEvent can arrive while a call
            // into the broker is still pending, and with single concurrency those two could block
            // each other.
            callbackBehavior.ConcurrencyMode = ConcurrencyMode.Multiple;

            // Ensure that exception detail is included in fault messages from callbacks.
            // Note: You cannot modify the callback behavior properties when using
            //       InstanceContextMode.Single so I am adding a CallbackDebugBehavior instead.
            CallbackDebugBehavior callbackDebugBehavior = endpoint.Behaviors.Find<CallbackDebugBehavior>();
            // Exception detail for callback faults is set through this debug behaviour, so that
            // faults raised in this process carry their detail back to the broker.
            if (callbackDebugBehavior == null)
            {
              callbackDebugBehavior = new CallbackDebugBehavior(true);
              endpoint.Behaviors.Add(callbackDebugBehavior);
            }
            callbackDebugBehavior.IncludeExceptionDetailInFaults = true;

            // Log faults with serialization issues when calling IMilarexAccountService.GetServerTime.
            if (endpoint.Behaviors.Find<ClientErrorHandlerBehavior>() == null)
            {
              endpoint.Behaviors.Add(new ClientErrorHandlerBehavior(_log));
            }
          }

          // Add behaviour to allow marshalling of custom exceptions to and from the service.
          endpoint.Behaviors.Add(new ClientExceptionMarshallingBehavior());

          // Create the channel to interact with the service.
          remoteInterface = channelFactory.CreateChannel(remoteAddress);
        }
        catch (System.TimeoutException)
        {
          // Try again if allowed (and time is remaining).
          if (connectionTimeout != null)
          {
            // A timeout retries immediately while time remains. Once the time has run out, or no
            // connectionTimeout was given, remoteInterface is still null and the method returns
            // false below.
            if (timerSpan.ElapsedMilliseconds < connectionTimeout.Value.TotalMilliseconds)
            {
              continue;
            }
          }
        }
        catch (CommunicationException ex)
        {
          _log.Trace(ex, $"CommunicationException in {nameof(CreateServiceInterface)}!");
        }
        catch (Exception ex)
        {
          _log.Trace(ex, $"Unhandled exception in {nameof(CreateServiceInterface)}!");
        }
        if (remoteInterface == null)
        {
          _log.Trace($"Failed to connect to service! : {serviceUri.ToString()}");
          remoteInterface = null;
          return false;
        }

        // Ensure the channel is of the correct type or break out if it isn't.
        clientChannel = remoteInterface as IClientChannel;
        if (clientChannel == null)
        {
          _log.Trace($"Failed to connect to service \"{serviceUri.ToString()}\"! " +
            $"Could not cast the interface object to {nameof(IClientChannel)}!");
          remoteInterface = null;
          return false;
        }

        // Check the service is running by calling a method on it. This is required for some types of connection.
        bool isServiceValid = false;
        bool endpointNotFound = false;
        try
        {
          // Creating a channel does not contact the service. This call is the first real round
          // trip, so it is what proves the broker is listening.
          isServiceValid = remoteInterface.ValidateServiceConnection();
        }
        catch (EndpointNotFoundException)
        {
          endpointNotFound = true;
        }
        catch (Exception ex)
        {
          _log.Trace(ex, $"Unhandled exception in ValidateService for service \"{serviceUri}\"!");
        }

        bool retrySuccess = false;
        if (endpointNotFound)
        {
          if (connectionTimeout != null)
          {
            if (timerSpan.ElapsedMilliseconds < connectionTimeout.Value.TotalMilliseconds)
            {
              // We have time left, we can perform another check for validation.
              retrySuccess = true;
            }
          }

          if (!retrySuccess)
            _log.Trace($"System.ServiceModel.EndpointNotFoundException exception in ValidateService for " +
              $"service \"{serviceUri}\"!");
        }

        // An unusable channel is closed when it is open, aborted when it is faulted, and always
        // disposed before any retry, so no channel is left behind between attempts.
        if (!isServiceValid)
        {
          // Connection cannot be used, so close and clean up it up.
          if (clientChannel.State == CommunicationState.Opened)
          {
            clientChannel.Close();
          }
          else if (clientChannel.State == CommunicationState.Faulted)
          {
            clientChannel.Abort();
          }
          clientChannel.Dispose();

          if(!retrySuccess)
          {
            _log.Trace($"Validation failed for service connection to \"{serviceUri}\"!");
            remoteInterface = null;
            // When validation fails with no retry allowed, remoteInterface is reset so that the
            // caller never receives a closed channel.
            return false;
          }
        }
        else
        {
          // We connected and validated the service.
          serviceValidated = true;
        }
      }

      // Reached only after a successful ValidateServiceConnection, so the returned interface has
      // completed at least one round trip.
      return true;
    }

    /// <summary>
    /// Closes the connection to an interface onto a remote object.
    /// </summary>
    /// <typeparam name="T">The type of the remote interface.</typeparam>
    /// <param name="remoteInterface">The interface to the remote object.</param>
    private void DestroyServiceInterface<T>(T remoteInterface)
    {
      IClientChannel? remoteChannel = remoteInterface as IClientChannel;
      if (remoteChannel == null)
        return;

      try
      {
        // Close can throw on a broken channel. The exception is logged and Dispose is still
        // attempted, so teardown never stops partway.
        remoteChannel.Close(); // If this fails the process can still shutdown.
      }
      catch (Exception ex)
      {
        _log.Critical(ex, $"Exception in Close on {nameof(DestroyServiceInterface)}");
      }

      try
      {
        remoteChannel.Dispose();
      }
      catch (Exception ex)
      {
        _log.Critical(ex, $"Exception in Dispose on {nameof(DestroyServiceInterface)}");
      }
    }
    #endregion

    #region WCF failure recovery methods
    /// <summary>
    /// Calls a service task and recovers from failures.
    /// </summary>
    /// <param name="serviceTask">The service task to execute.</param>
    /// <param name="methodName">The name of the method being called.</param>
    /// <typeparam name="T">The return type of the service task.</typeparam>
    /// <returns>The result of the service task.</returns>
    private T CallServiceTaskWithFailureRecovery<T>(Func<T> serviceTask, string methodName)
    {
      // Like the void variant, this wrapper waits for a connect or reconnect in progress before
      // each call and reconnects itself if still disconnected. Failed calls are handled through
      // HandleServiceTaskException.
      int retryCount = 0;
      T returnValue = default(T)!;

      bool complete = false;
      // The loop ends only on success or when an exception is thrown. Since every
      // failure increments retryCount, a call runs at most MaximumCallRetryCount + 1 times: 11
      // with the default of 10.
      while (!complete)
      {
        if (!WaitForBrokerConnectionComplete())
        {
          // Try to reconnect if the connection has dropped.
          if (!ReconnectToBroker())
          {
            ThrowFatalTaskException("The broker is unavailable and could not be connected to.", brokerConnectionFailure: true);
          }
        }

        try
        {
          // Perform the call to the service task.
          returnValue = serviceTask.Invoke();

          // No exception, complete!
          complete = true;
        }
        catch (Exception ex)
        {
          HandleServiceTaskException(ex, methodName, retryCount);
          ++retryCount;
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Calls a service task which has a void return type and recovers from failures.
    /// </summary>
    /// <param name="serviceTask">The void function it invoke.</param>
    /// <param name="methodName">The name of the method to call.</param>
    private void CallServiceTaskWithFailureRecoveryVoidReturn(Action serviceTask, string methodName)
    {
      int retryCount = 0;

      bool complete = false;
      while (!complete)
      {
        // Before each attempt, the method waits for any connect or reconnect in progress. If the
        // result is still disconnected, it reconnects itself, and if that fails it throws a broker
        // connection failure instead of calling on a null interface.
        if (!WaitForBrokerConnectionComplete())
        {
          // Try to reconnect if the connection has dropped.
          if (!ReconnectToBroker())
          {
            ThrowFatalTaskException("The broker is unavailable and could not be connected to.", brokerConnectionFailure: true);
          }
        }

        try
        {
          // Perform the call to the service task.
          serviceTask.Invoke();

          // No exception, complete!
          complete = true;
        }
        catch (Exception ex)
        {
          HandleServiceTaskException(ex, methodName, retryCount);
          ++retryCount;
        }
      }
    }

    /// <summary>
    /// Handles exceptions occurring during a service task.
    /// </summary>
    /// <param name="exception">The exception that occurred.</param>
    /// <param name="methodName">The name of the method being called.</param>
    /// <param name="retryCount">The current retry count.</param>
    private void HandleServiceTaskException(Exception exception, string methodName, int retryCount)
    {
      // Multiple exceptions can be raised at once so we need to recurse here.
      if (exception is AggregateException aggregateException)
      {
        _log.Critical($"{aggregateException.GetType().Name} on call to broker service for method" +
          $" \"{methodName}\". See MilarexAccountBroker log for full details.");
        foreach (Exception innerException in aggregateException.InnerExceptions.ToList())
        {
          HandleServiceTaskException(innerException, methodName, retryCount);
        }
      }

      // Exceptions to handle immediately.
      if(exception is NotSupportedException)
      {
        // The service doesn't support this method, throw immediately as a fatal error.
        ThrowFatalTaskException($"Milarex Account Not Supported Exception thrown for method \"{methodName}\"",
          exception, false);

      }

      // A disposed session will never succeed, so the call stops at once instead of using up its
      // retries.
      if (exception is MilarexAccountSessionDisposedException)
      {
        // Do not retry if the session is disposed.
        ThrowFatalTaskException($"Milarex Account Session Disposed Exception thrown for " +
          $"method \"{methodName}\", no further attempts will be made", exception, false);

      }

      // Repeating an authentication failure cannot succeed without the user's action, so it is not
      // retried.
      if(exception is MilarexAccountAuthenticationFailureException)
      {
        ThrowFatalTaskException($"Milarex Account Authentication Failure Exception thrown for " +
          $"method \"{methodName}\", no further attempts will be made", exception, false);

      }

      _log.Trace(exception, "Exception on call to broker service");
      // Max retry count exceeded.
      if (retryCount >= MaximumCallRetryCount)
      {
        _log.Critical($"Exceeded retry count in {nameof(HandleServiceTaskException)} for method \"{methodName}\"");
        ThrowFatalTaskException($"Exceeded the retry count of \"{MaximumCallRetryCount}\" on attempted " +
          $"call to \"{methodName}\".", exception, false);
      }

      // Faulted exceptions.
      bool serviceFaulted = false;
      // A channel in the faulted state is always treated as dead. Other communication errors are
      // tested with a cheap validation call first, so that a single failed message does not force
      // a full reconnect.
      if (exception is CommunicationObjectFaultedException)
      {
        serviceFaulted = true;
      }
      else if (exception is CommunicationException)
      {
        // Check that the service is running by performing a basic operation.
        try
        {
          serviceFaulted = !_serviceInterface.ValidateServiceConnection();
        }
        catch (Exception)
        {
          // The validate failed, the channel is most likely dead.
          serviceFaulted = true;
        }
      }

      // Service has faulted, attempt a new connection.
      if (serviceFaulted)
      {
        // Attempt to reconnect, connect will throw an exception if it cant establish with the remote interface
        // in the given time period.
        if (!ReconnectToBroker())
        {
          _log.Critical($"Failed to reconnect to broker in {nameof(HandleServiceTaskException)} for " +
            $"method \"{methodName}\"");
          ThrowFatalTaskException("Failed to reconnect to broker after faulting exception on attempted " +
            $"call to \"{methodName}\".", exception, brokerConnectionFailure: true);
        }

        // Note: It is assumed that the caller may be holding a reference to the previous interface and will now refresh it.
        return;
      }
    }

    /// <summary>
    /// Wraps a call to a service task in an appropriate exception wrapper and throws it.
    /// </summary>
    /// <param name="message">Inforamtion about what went wrong.</param>
    /// <param name="exception">The exception that was thrown.</param>
    /// <param name="brokerConnectionFailure">True if the broker connection failed.</param>
    private void ThrowFatalTaskException(string message, Exception? exception = null, bool brokerConnectionFailure = false)
    {
      // Work out the type of the inner exception to aid debugging.
      Exception? innerException = exception?.InnerException;
      // Only the type of the inner exception is added to the message. The failing exception itself
      // is not chained as the inner exception of the new one; its inner exception is passed on
      // instead.
      if (innerException != null)
      {
        if (!message.EndsWith("."))
          message += ".";
        message += $" InnerException is of type \"{innerException.GetType().FullName}\".";
      }

      if (brokerConnectionFailure)
      {
        // A broker connection failure takes priority over the type of the original exception, so
        // callers can tell an unreachable broker apart from a service-side error.
        throw new MilarexAccountBrokerConnectionFailureException(message, innerException);
      }
      else if (exception is NotSupportedException)
      {
        // No type changing here as callers catch it to fall back to older service methods.
        throw new NotSupportedException(message, innerException);
      }
      else if (exception is MilarexAccountAuthenticationFailureException)
      {
        // The broker-side session ID is copied onto the new exception, so callers can tell which
        // session failed.
        MilarexAccountAuthenticationFailureException milarexEx = (MilarexAccountAuthenticationFailureException)exception;
        throw new MilarexAccountAuthenticationFailureException(message, innerException)
        {
          SessionId = milarexEx.SessionId,
        };
      }
      else if (exception is MilarexAccountNetworkFailureException)
      {
        MilarexAccountNetworkFailureException milarexEx = (MilarexAccountNetworkFailureException)exception;
        throw new MilarexAccountNetworkFailureException(message, innerException)
        {
          SessionId = milarexEx.SessionId,
        };
      }
      else if (exception is MilarexAccountSessionDisposedException)
      {
        MilarexAccountSessionDisposedException milarexEx = (MilarexAccountSessionDisposedException)exception;
        throw new MilarexAccountSessionDisposedException(message, innerException)
        {
          SessionId = milarexEx.SessionId,
        };
      }
      else if (exception is MilarexAccountException)
      {
        MilarexAccountException milarexEx = (MilarexAccountException)exception;
        throw new MilarexAccountException(message, innerException)
        {
          SessionId = milarexEx.SessionId,
        };
      }
      else
      {
        throw new MilarexAccountException(message, innerException);
      }
    }

    #endregion

    /// <summary>
    /// Gets the username for the currently signed in Milarex Account user.
    /// </summary>
    /// <param name="sessionId">The ID of the session to get the info for.</param>
    /// <returns>The username for the currently signed in Milarex Account user.</returns>
    public Task<string?> GetMilarexAccountUserName(int sessionId)
    {
      return Task.Factory.StartNew<string?>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetMilarexAccountUserName(_processID, sessionId);
        }, "GetMilarexAccountUserName");
      });
    }

    /// <inheritdoc/>
    public Task<string?> GetLastMilarexAccountUserName()
    {
      return Task.Factory.StartNew<string?>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetLastMilarexAccountUserName();
        }, "GetLastMilarexAccountUserName");
      });
    }

    /// <inheritdoc/>
    public Task<bool> GetSessionFaulted(int sessionId)
    {
      return Task.Factory.StartNew<bool>(() =>
      {
        return CallServiceTaskWithFailureRecovery(() =>
        {
          return _serviceInterface.GetSessionFaulted(_processID, sessionId);
        }, "GetSessionFaulted");
      });
    }
  }
}
