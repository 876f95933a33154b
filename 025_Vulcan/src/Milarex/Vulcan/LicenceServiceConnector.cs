/*
 * Obtains product licences from an account broker service and keeps them per product for later
 * lookup. It looks first for a locally cached session. Failing that, it connects to the broker,
 * possibly after launching a sign-in executable. The constructor builds a fixed list of product
 * definitions; a name not in that list gets a definition made on the spot. Each licence obtained
 * becomes an m_LicenceMap entry that GetAuthorisedData reads and that ReturnLicence, Dispose and
 * the session's expired and invalid events remove.
 */
namespace Milarex.Vulcan
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;

  using Milarex.AccountServices;
  using Milarex.Libraries.Logging;
  using Milarex.Mdf.Licence;

  /// <summary>
  /// Wrapper class for connecting to the Milarex Account Broker and obtaining/returning licences as necessary.
  /// </summary>
  public class LicenceServiceConnector : IDisposable
  {
    private const string m_VulcanProductDisplayName = "Vulcan";

    private const string m_VulcanProductName = "Milarex.Vulcan.Envisage";

    private const string m_MilarexExtendDisplayName = "Milarex Extend";

    private const string m_VulcanPythonProductName = "Milarex.Vulcan.Python";

    private const string m_VulcanPythonFeatureCode = "740";

    private const string m_VulcanCppRuntimeProductName = "Milarex.Vulcan.CppRuntime";

    private const string m_VulcanCppRuntimeFeatureCode = "659";

    private const string m_AegisDisplayName = "Aegis";

    private const string m_AegisProductName = "Third.Aegis.Designer";

    private const string m_AegisFeatureCode = "743";

    private readonly object _AuthorisedLicenceLock = new object();

    /// <summary>
    /// Built once in the constructor; RequestLicence finds a definition here by exact product name,
    /// so each known product reuses the same definition and ProductInfo object.
    /// </summary>
    private readonly List<VulcanProductDefinition> m_ProductDefinitionList;

    /// <summary>
    /// Item1 is the product info, Item2 the live licence session (null when the entry came from the
    /// cache), Item3 the authorised licences, filled lazily by GetAuthorisedData. Entries are found
    /// by product name, by ProductInfo reference or by session reference.
    /// </summary>
    private List<Tuple<MilarexAccountProductInfo, IMilarexAccountLicenseSession, List<AuthorisedLicence>>> m_LicenceMap;

    /// <summary>
    /// Set by ConnectToBroker and shared by every later licence request once ConnectedToBroker is
    /// true.
    /// </summary>
    private IMilarexAccountSession _brokerSession;

    /// <summary>
    /// Stays null when the environment variable is unset and the default directory is missing, in
    /// which case SignIn only logs and returns.
    /// </summary>
    private String m_BrokerPath;

    /// <summary>
    /// Constructs a new instance of the <see cref="LicenceServiceConnector" /> class.
    /// </summary>
    public LicenceServiceConnector()
    {
      // The main product passes an empty feature code, so it requests no minimum feature; each of
      // the other three requires its own feature code.
      m_ProductDefinitionList = new List<VulcanProductDefinition>
      {
        new VulcanProductDefinition(
          LicenceServiceConnector.m_VulcanProductName, 
          LicenceServiceConnector.m_VulcanProductDisplayName, ""),
        new VulcanProductDefinition(
          LicenceServiceConnector.m_VulcanPythonProductName,
          LicenceServiceConnector.m_MilarexExtendDisplayName,
          LicenceServiceConnector.m_VulcanPythonFeatureCode),
        new VulcanProductDefinition(
          m_VulcanCppRuntimeProductName,
          LicenceServiceConnector.m_MilarexExtendDisplayName,
          LicenceServiceConnector.m_VulcanCppRuntimeFeatureCode),
        new VulcanProductDefinition(
          LicenceServiceConnector.m_AegisProductName,
          LicenceServiceConnector.m_AegisDisplayName,
          LicenceServiceConnector.m_AegisFeatureCode)
      };

      m_LicenceMap =
        new List<Tuple<MilarexAccountProductInfo, IMilarexAccountLicenseSession, List<AuthorisedLicence>>>();

      // Only Error, Warning, Critical and Info pass by default. The Trace calls used throughout
      // this class appear only when VULCAN_BROKER_DEBUG is exactly "1", which switches the filter
      // to All.
      ILogManager manager = new LogManager();
      SeverityFilter filters = SeverityFilter.Error | SeverityFilter.Warning | SeverityFilter.Critical | SeverityFilter.Info;
      var brokerDebug = Environment.GetEnvironmentVariable("VULCAN_BROKER_DEBUG");
      if (String.Equals(brokerDebug, "1", StringComparison.Ordinal))
      {
        filters = SeverityFilter.All;
      }
      manager.AddLogTarget(
        new LogTargetConsole(null /*logFormatter*/), 
        string.Empty /*syncNamespace*/,
        filters /* severityFilter */);
      Log = manager.GetLogger("MilarexAccount");

      // The environment variable, when set and non-empty, overrides the default install location
      // below.
      m_BrokerPath = Environment.GetEnvironmentVariable("VULCAN_BROKER_PATH");

      if (String.IsNullOrEmpty(m_BrokerPath))
      {
        // Fall back to default installation directory.
        string programFilesDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        m_BrokerPath = Path.Combine(programFilesDir, "Common Files/Milarex/MilarexAccountServices");
        if (!Directory.Exists(m_BrokerPath))
        {
          m_BrokerPath = null;
        }
      }
    }

    /// <summary>
    /// Gets the logger.
    /// </summary>
    private ILogger Log { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether we are connected to the broker.
    /// </summary>
    private bool ConnectedToBroker { get; set; }

    /// <summary>
    /// Dispose the license connector class
    /// </summary>
    public void Dispose()
    {
      // Disposing each stored session hands its licence back; entries from the cache have a null
      // session, hence the null-conditional call. Resetting the flag makes the next
      // ConnectToBroker go through binding and connecting again.
      if (m_LicenceMap.Any())
      {
        foreach (var tuple in this.m_LicenceMap)
        {
          Log.Trace("Returning Milarex Account licence for {0}.", tuple.Item1.DisplayName);
          tuple.Item2?.Dispose();
        }

        m_LicenceMap.Clear();
      }

      ConnectedToBroker = false;
    }

    /// <summary>
    /// Requests a licence from the Milarex Account Licensing service.
    /// </summary>
    /// <param name="productName">Name of the product to obtain a license for.</param>
    /// <returns><c>true</c> if a licence was obtained, otherwise <c>false</c>.</returns>
    public bool RequestLicence(string productName)
    {
      Log.Trace($"Licence requested for product: {productName}");

      // Matching uses ordinal equality on the product name. An unknown name such as "X" gets a
      // definition whose name and display name are both "X" and that asks for no minimum feature.
      VulcanProductDefinition productDefinition = m_ProductDefinitionList.Where(def => def.ProductInfo.Name == productName).FirstOrDefault();

      if (productDefinition == null)
      {
        Log.Info($"Unknown product requested: {productName}.");
        productDefinition = new VulcanProductDefinition(productName, productName, "");
      }

      // The delayed continuation reads this captured flag. If the request is still running after
      // three seconds, for example while the sign-in window is open, it logs an Info message so
      // the wait is visible.
      var requestInProgress = true;

      Task.Delay(TimeSpan.FromSeconds(3)).ContinueWith(t =>
      {
        if (requestInProgress)
        {
          Log.Info($"Checking for {productDefinition.ProductInfo.DisplayName} licence.");
        }
      });

      // The task wraps the private overload and is only started by one of the two branches below.
      var task = new Task(() => RequestLicence(productDefinition));

      // A cache hit has already added a map entry with a null session, so the broker connection
      // runs in the background to upgrade it, without sign-in. On a miss it runs on this thread,
      // and the caller waits for the broker before this method returns.
      if (RequestCachedLicence(productDefinition))
      {
        Log.Trace("Asynchronously connect to broker");
        task.Start();
      }
      else
      {
        Log.Trace("Synchronously connect to broker and request session");
        task.RunSynchronously();
      }


      requestInProgress = false;
      return true;
    }

    /// <summary>
    /// Returns a licence to the License Pool
    /// </summary>
    /// <param name="productName">Name of the product licence to return <see cref="MilarexAccountProductLicenseInfo"/>.</param>
    public void ReturnLicence(String productName)
    {
      Log.Trace("Authorised data requested by process");

      // Only the first entry with a matching name is released; an unknown name does nothing.
      // Clearing Item3 also empties any list a caller got earlier from GetAuthorisedData, because
      // that method hands out this same list object.
      var tuple = m_LicenceMap.FirstOrDefault(entry => entry.Item1.Name == productName);

      if (tuple != null)
      {
        Log.Trace("Returning Milarex Account licence for {0}.", tuple.Item1.DisplayName);

        tuple.Item2?.Dispose();
        tuple.Item3.Clear();
        m_LicenceMap.Remove(tuple);
      }
    }

    /// <summary>
    /// Gets the authorised data for the specified product.
    /// </summary>
    /// <param name="productName">Name of the product</param>
    public List<AuthorisedLicence> GetAuthorisedData(string productName)
    {
      // The stored list itself is returned, not a copy. An empty list is filled once from the
      // session's product licences and time till expiry. The lock stops two concurrent first calls
      // from filling it twice, and it is shared with the session event handlers.
      var tuple = m_LicenceMap.FirstOrDefault(entry => entry.Item1.Name == productName);
      if (tuple != null)
      {
        lock (_AuthorisedLicenceLock)
        {
          if (!tuple.Item3.Any())
          {
            Log.Trace("Retrieving authorised licences from session");
            var session = tuple.Item2;
            // Entries added from the cache carry the list parsed from the cached licence string,
            // so this fill step is meant for entries that hold a live session.
            var authorisedLicenses = tuple.Item3;
            authorisedLicenses.AddRange(
              AuthorisedLicence.GetAuthorisedLicences(
                session.ProductLicenses.ToList(),
                session.TimeTillExpiry.Value));
          }
          Log.Trace("Returning existing authorised licences");
          return tuple.Item3;
        }
      }
      Log.Trace("Unable to retrieve authorised icences. No licence session found for {0}.",
        productName);
      // A new empty list that is not stored, so callers cannot tell an unknown product from one
      // without licences.
      return new List<AuthorisedLicence>();
    }

    private bool RequestCachedLicence(VulcanProductDefinition productDefinition)
    {
      Log.Trace($"Checking cache for product: {productDefinition.ProductInfo.DisplayName}");

      if (productDefinition.CreationParams.LicenseSessionId.HasValue)
      {
        Log.Trace($"Required Session ID: {productDefinition.CreationParams.LicenseSessionId.Value}");
      }

      if (productDefinition.CreationParams.MinimumRequiredFeatures != null)
      {
        Log.Trace($"Required Features: {string.Join(",", productDefinition.CreationParams.MinimumRequiredFeatures.ToArray())}");
      }

      // The cache lookup is keyed by product name, requested session id and minimum features. In
      // the result, Item1 is the session id, Item2 the user name, Item4 the licence JSON and Item5
      // the licence type; Item3 is not read here.
      Tuple<int?, string, string, string, string> sessionInfo = Licence.RequestCachedSessionForProduct(
        productDefinition.ProductInfo.Name,
        productDefinition.CreationParams.LicenseSessionId,
        productDefinition.CreationParams.MinimumRequiredFeatures);

      if (sessionInfo != null)
      {
        Log.Trace("Cached session found!");

        if (sessionInfo.Item1.HasValue)
        {
          // Writing the session id back into the shared definition makes the later broker request
          // in the private RequestLicence ask for the same session.
          productDefinition.CreationParams.LicenseSessionId = sessionInfo.Item1;
        }

        string username = sessionInfo.Item2;
        string licenceString = sessionInfo.Item4;
        string licenceType = sessionInfo.Item5;

        Log.Trace($"Username: {username}");
        Log.Trace($"Licence Type: {licenceType}");

        // Cached licences are given a fixed fifteen-minute time till expiry.
        var licences = AuthorisedLicence.GetAuthorisedLicencesFromJson(licenceString, TimeSpan.FromMinutes(15));
        // The null session marks this entry as cache-only. The private RequestLicence uses that
        // mark to connect without sign-in and then replaces the entry.
        this.m_LicenceMap.Add(new Tuple<MilarexAccountProductInfo, IMilarexAccountLicenseSession, List<AuthorisedLicence>>(
                                productDefinition.ProductInfo,
                                null,
                                licences));

        return true;
      }
      else
      {
        Log.Trace("No cached session found.");
        return false;
      }
    }
    /// <summary>
    /// Runs the sign-in executable from the broker directory and blocks until it exits. A missing
    /// path, a missing executable or a start failure is only logged, and the caller goes on to
    /// connect regardless.
    /// </summary>
    private void SignIn(string signInArguments)
    {
      Log.Trace("Attempting sign in.");

      if (String.IsNullOrEmpty(m_BrokerPath))
      {
        Log.Trace("No broker path.");
        return;
      }

      string signInExePath = Path.Combine(m_BrokerPath, "MilarexAccountSignIn.exe");

      if (!File.Exists(signInExePath))
      {
        Log.Trace("Unable to find sign in executable.");
        return;
      }

      //To validate the user, Start the SignIn application
      ProcessStartInfo start = new ProcessStartInfo();
      start.FileName = signInExePath;
      start.Arguments = signInArguments;
      start.CreateNoWindow = false;
      start.UseShellExecute = false;

      Process process = new Process();
      process.StartInfo = start;

      try
      {
        process.Start();
        process.WaitForExit();
        Log.Trace("Sign in complete.");
      }
      catch (Exception e)
      {
        Log.Trace("Error with SignIn: " + e.Message);
      }
    }

    /// <summary>
    /// Returns at once after a previous success. Otherwise it binds the service assemblies and
    /// connects; the connection blocks on .Result.
    /// </summary>
    private bool ConnectToBroker(bool trySignIn)
    {
      if (ConnectedToBroker)
      {
        return true;
      }

      if (!Milarex.AccountServices.MilarexAccountServiceLocator.BindAccountServiceAssemblies(
        new Milarex.AccountServices.MilarexAccountServiceLocator.BindingParams(),
        Log))
      {
        Log.Warning("Failed to bind Milarex Account broker assemblies.");
        return false;
      }

      Log.Trace("Successfully bound Milarex Account broker assemblies.");

      // Interactive login is disabled in the connection itself; any user sign-in happens through
      // the external executable in SignIn.
      var sessionConnectionParams = new SessionConnectionParams
      {
        AllowInteractiveLogin = false,
      };

      var sessionManagement = Milarex.AccountServices.MilarexAccountServiceLocator.SessionManagement;

      // With trySignIn, an available server leads to the sign-in executable and an unavailable one
      // to an anonymous session. Without it, neither is done.
      if (trySignIn)
      {
        if (sessionManagement.IsMilarexAccountServerAvailable().Result)
        {
          SignIn("");
        }
        else
        {
          sessionConnectionParams.AnonymousSession = true;
        }
      }

      // The value must parse as an int, or it is ignored; for example "12" requests session 12,
      // while "abc" requests no particular session.
      var maybeGetSessionFromEnv = Environment.GetEnvironmentVariable("VULCAN_BROKER_SESSIONID");
      if (!String.IsNullOrEmpty(maybeGetSessionFromEnv)
        && int.TryParse(maybeGetSessionFromEnv, out int sessionId))
      {
        sessionConnectionParams.RequestedSessionID = sessionId;
      }

      _brokerSession = sessionManagement.ConnectSessionAsync(sessionConnectionParams).Result;

      if (_brokerSession == null)
      {
        // A failure is a Warning only when sign-in was attempted. The background upgrade of a
        // cached licence, which passes false, fails quietly at Trace level.
        if (trySignIn)
        {
          Log.Warning("Failed to obtain a session from the Milarex Account broker.");
        }
        else
        {
          Log.Trace("Failed to obtain a session from the Milarex Account broker.");
        }
        return false;
      }

      Log.Trace("Successfully connected to Milarex Account broker.");

      ConnectedToBroker = true;
      return true;
    }

    private void RequestLicence(VulcanProductDefinition productDefinition)
    {
      var productInfo = productDefinition.ProductInfo;

      // Check if already requested
      var tuple = m_LicenceMap.FirstOrDefault(entry => entry.Item1 == productInfo);
      // Matching is by reference, which works for known products because their definitions, and so
      // their ProductInfo objects, are reused.
      var trySignIn = true;
      if (tuple != null)
      {
        if (tuple.Item2 != null)
        {
          Log.Trace("Session already established for product: {0}", productInfo.Name);
          return;
        }
        else
        {
          // A cache-only entry already gives the user a licence, so the upgrade connects without
          // launching sign-in or asking for an anonymous session.
          trySignIn = false;
        }
      }

      // If not already connected, do so now
      if (!ConnectToBroker(trySignIn))
      {
        return;
      }

      // Obtain a licence session.
      IMilarexAccountLicenseSession newLicenceSession;
      try
      {
        // The call blocks until the broker answers. On an exception the map is left as it was, so
        // a cached entry stays in place.
        newLicenceSession =
          _brokerSession.Licensing.GetLicenseForProduct(
            productInfo,
            productDefinition.CreationParams)
            .ResultWithExceptionRethrowing().ReturnValue;
      }
      catch (Exception ex)
      {
        Log.Warning(ex, "Exception when attempting to obtain Milarex Account licence for {0}.",
          productInfo.DisplayName);
        return;
      }

      if (newLicenceSession == null)
      {
        Log.Error("Failed to obtain Milarex Account licence for {0}.", productInfo.DisplayName);
        return;
      }

      // Check if the licence is valid (not expired, etc).
      var requiredFeatureCodes = newLicenceSession.ProductLicenses.Any()
        ? new HashSet<string>(newLicenceSession.ProductLicenses.Where(x => x.FeatureCodes != null).SelectMany(x => x.FeatureCodes))
        : new HashSet<string>();

      // A session that fails the check is not stored and gets no event handlers.
      if (!CheckLicence(requiredFeatureCodes, newLicenceSession.LicenseString, productInfo.ReleaseDate, true))
      {
        return;
      }

      // Add event handlers.
      newLicenceSession.LicenseUpdated += () => this.LicenceUpdatedEvent(newLicenceSession);
      newLicenceSession.LicenseExpired += () => this.LicenceExpiredEvent(newLicenceSession);
      newLicenceSession.LicenseInvalid += () => this.LicenceInvalidEvent(newLicenceSession);

      // Store tuple in map for calls to GetAuthorisedData.
      if (tuple != null)
      {
        // The cache-only entry is swapped for one holding the live session and an empty list, so
        // the next GetAuthorisedData rebuilds the list from the session.
        this.m_LicenceMap.Remove(tuple);
      }

      this.m_LicenceMap.Add(
        new Tuple<MilarexAccountProductInfo, IMilarexAccountLicenseSession, List<AuthorisedLicence>>(
          productInfo,
          newLicenceSession,
          new List<AuthorisedLicence>()));

      Log.Trace("Successfully obtained Milarex Account licence for {0}.", productInfo.DisplayName);
    }

    /// <summary>
    /// The library call signals failure by throwing, so any exception becomes false; logError only
    /// controls whether that failure is logged.
    /// </summary>
    private bool CheckLicence(HashSet<string> requiredFeatureCodes, string licenceString, DateTimeOffset releaseDate, bool logError)
    {
      try
      {
        var featureCount = requiredFeatureCodes.Count();
        Log.Trace($"Number of feature codes to check: {featureCount}");
        Log.Trace($"Feature codes {string.Join(", ", requiredFeatureCodes)}");

        Milarex.Mdf.Licence.Licence.CheckLicence(
          licenceString,
          requiredFeatureCodes.ToArray(),
          releaseDate,
          false); // Don't check access grant
      }
      catch (Exception exception)
      {
        if (logError)
        {
          Log.Error($"Licence check failed. Error: {exception.Message}");
        }
        return false;
      }

      return true;
    }

    private void LicenceUpdatedEvent(IMilarexAccountLicenseSession sessionObject)
    {
      // Takes the same lock as GetAuthorisedData and the other handlers, and finds the entry by
      // session reference.
      lock (_AuthorisedLicenceLock)
      {
        var tuple = m_LicenceMap.FirstOrDefault(entry => entry.Item2 == sessionObject);
        if (tuple != null)
        {
          Log.Trace("Updating Milarex Account licence for {0}.", tuple.Item1.DisplayName);
          var session = tuple.Item2;
          var authorisedLicenses =
            AuthorisedLicence.GetAuthorisedLicences(
                session.ProductLicenses.ToList(),
                session.TimeTillExpiry.Value);
        }
      }
    }

    private void LicenceExpiredEvent(IMilarexAccountLicenseSession sessionObject)
    {
      // Disposes the session and drops its entry, so later GetAuthorisedData calls for that
      // product return an empty, unstored list.
      lock (_AuthorisedLicenceLock)
      {
        var tuple = m_LicenceMap.FirstOrDefault(entry => entry.Item2 == sessionObject);

        Log.Warning("{0} Milarex Account licence expired.", tuple.Item1.DisplayName);

        sessionObject?.Dispose();
        m_LicenceMap.Remove(tuple);
      }
    }

    private void LicenceInvalidEvent(IMilarexAccountLicenseSession sessionObject)
    {
      // Handled the same way as expiry: the session is disposed and its entry removed under the
      // shared lock.
      lock (_AuthorisedLicenceLock)
      {
        var tuple = m_LicenceMap.FirstOrDefault(entry => entry.Item2 == sessionObject);

        Log.Warning("{0} Milarex Account licence is no longer valid.", tuple.Item1.DisplayName);

        sessionObject?.Dispose();
        m_LicenceMap.Remove(tuple);
      }
    }
  }

  /// <summary>
  /// This class matches a product to the Milarex Account Broker.
  /// </summary>
  public class VulcanProductDefinition
  {
    /// <summary>Initializes a new instance of the <see cref="VulcanProductDefinition"/> class.</summary>
    /// <param name="name">Unique name identifier of the product.</param>
    /// <param name="displayName">Human readable name of the product.</param>
    /// <param name="minimumFeature">Minimum feature required for this product.</param>
    public VulcanProductDefinition(string name, string displayName, string minimumFeature)
    {
      // Every definition gets the same release date and version label; the release date is later
      // passed to CheckLicence.
      ProductInfo = new MilarexAccountProductInfo
      {
        Name = name,
        DisplayName = displayName,
        ReleaseDate = new DateTimeOffset(2021, 5, 19, 0, 0, 0, TimeSpan.Zero),
        VersionLabel = "14.3.0.63",
        LicenseFormat = Milarex.Mdf.Licence.Licence.GetLicenceFormat(),
      };

      CreationParams = new LicenseCreationParams();
      // Immediate return behaviour is set on every definition.
      CreationParams.LicenseReturnBehavior = LicenseReturnBehavior.Immediate;

      // Request XCL session ID
      if (ProductInfo.Name == "Milarex.Vulcan.Envisage")
      {
        // Only the main product reads this environment variable, and only a value that parses as
        // an int becomes the requested licence session id.
        var maybeGetSessionId = Environment.GetEnvironmentVariable("VULCAN_LICENSE_SESSIONID");
        if (!String.IsNullOrEmpty(maybeGetSessionId)
          && int.TryParse(maybeGetSessionId, out int sessionId))
        {
          CreationParams.LicenseSessionId = sessionId;
        }
      }

      // Request minimum feature if required
      if (!string.IsNullOrEmpty(minimumFeature))
      {
        // A null or empty feature leaves MinimumRequiredFeatures unset, which RequestCachedLicence
        // checks for null before logging it.
        var features = new HashSet<string>();
        features.Add(minimumFeature);
        CreationParams.MinimumRequiredFeatures = features;
      }
    }

    /// <summary>
    /// Gets or sets ProductInfo instance.
    /// </summary>
    public MilarexAccountProductInfo ProductInfo { get; set; }

    /// <summary>
    /// Gets or sets Licence Creation Params for requesting licences.
    /// </summary>
    public LicenseCreationParams CreationParams { get; set; }
  }
}
