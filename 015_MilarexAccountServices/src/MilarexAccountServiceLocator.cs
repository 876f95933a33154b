/*
 * Lets callers locate an account-services install directory, then resolve assemblies from it and
 * connect to the broker through one shared, reference-counted connector.
 * BindAccountServiceAssemblies serializes binding attempts using a lock, an in-progress flag and a
 * reset event. It tries an override directory and then a folder under Common Program Files,
 * passing each through BindAccountServiceAssembliesInternal. That method records the directory's
 * DLL paths, hooks AppDomain.AssemblyResolve and creates the connector. Later successful binds
 * only raise the reference count, and UnbindAccountServiceAssemblies tears everything down when
 * the count returns to zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using Milarex.Libraries.Logging;
using System.ServiceModel.Channels;
using System.Globalization;

namespace Milarex.AccountServices
{
    public static class MilarexAccountServiceLocator
    {
        /// <summary>
        /// Options for one bind call; empty or null values mean "use the default search path" and
        /// "keep the current server address".
        /// </summary>
        public class BindingParams
        {
            public string OverrideInstallSearchLocation { get; set; }
            /// <summary>
            /// Only code inside the same assembly can set this.
            /// </summary>
            internal string OverrideMilarexAccountServerLocation { get; set; }

            public BindingParams()
            {
            }
        }

        /// <summary>
        /// Guards the binding flags, the reference count and the connector teardown below.
        /// </summary>
        private static object _accessMutex = new object();
        private static bool _assemblyPathBindingInProgress = false;
        /// <summary>
        /// Starts signalled so that waiters pass straight through until the first bind attempt
        /// resets it.
        /// </summary>
        private static ManualResetEvent _assemblyPathBindingAttemptCompletedEvent = new ManualResetEvent(true);
        private static bool _boundAssemblyPath = false;
        /// <summary>
        /// Number of successful bind calls not yet matched by UnbindAccountServiceAssemblies; set
        /// to 1 by the first successful bind.
        /// </summary>
        private static int _boundAssemblyReferenceCount = 0;
        private static ILogger _log;
        private static string _milarexAccountServicesInstallDir;
        private static Dictionary<string, string> _milarexAccountAssemblyNamesToPaths;
        private static List<string> _milarexAccountSatelliteResourceAssemblyPaths;
        private static MilarexAccountServiceConnector _serviceConnector;
        /// <summary>
        /// Static and only overwritten by a non-empty override, so an address given once also
        /// applies to later rebinds.
        /// </summary>
        private static string _milarexAccountServerAddressOverride = null;

        public static string MilarexAccountServicesInstallDir => _milarexAccountServicesInstallDir;
        /// <summary>
        /// Null whenever nothing is bound, because unbinding and a failed connect both clear the
        /// connector.
        /// </summary>
        public static IMilarexAccountSessionManagement SessionManagement => _serviceConnector;

        public static bool BindAccountServiceAssemblies(BindingParams bindingParams, ILogger log = null)
        {
            // Convenience overload that discards the broker process created while connecting.
            return BindAccountServiceAssemblies(bindingParams, out Process brokerProcess, log);
        }

        public static bool BindAccountServiceAssemblies(BindingParams bindingParams, out Process createdProcess, ILogger log = null)
        {
            createdProcess = null;

            bool lockObtained = false;
            try
            {
                Monitor.Enter(_accessMutex, ref lockObtained);

                // Another thread is mid-attempt: release the lock while waiting on the event so
                // that thread can take the lock to finish, then recheck, because its attempt may
                // have failed.
                while (_assemblyPathBindingInProgress)
                {
                    Monitor.Exit(_accessMutex);
                    lockObtained = false;
                    _assemblyPathBindingAttemptCompletedEvent.WaitOne();
                    Monitor.Enter(_accessMutex, ref lockObtained);
                }

                // Already bound: share the existing connector and count this caller, so each
                // success needs a matching unbind.
                if (_boundAssemblyPath)
                {
                    _boundAssemblyReferenceCount++;
                    return true;
                }

                // Claim the attempt before releasing the lock; the directory search and broker
                // connection then run without holding it.
                _assemblyPathBindingInProgress = true;
                _assemblyPathBindingAttemptCompletedEvent.Reset();
            }
            finally
            {
                if (lockObtained)
                {
                    Monitor.Exit(_accessMutex);
                }
            }

            // The logger is replaced on every real bind attempt, not on ref-count-only calls.
            _log = log ?? new NullLogger();
            _log.Trace("MilarexAccountServiceLocator - {0}", "5.1.0.1772");

            string milarexAccountServicesSearchDir = null;
            if (!string.IsNullOrEmpty(bindingParams.OverrideInstallSearchLocation))
            {
                milarexAccountServicesSearchDir = bindingParams.OverrideInstallSearchLocation;
            }
            if (!string.IsNullOrEmpty(bindingParams.OverrideMilarexAccountServerLocation))
            {
                _milarexAccountServerAddressOverride = bindingParams.OverrideMilarexAccountServerLocation;
            }
            try
            {
                // A null override makes the internal call return false at once, so both "no
                // override" and "override failed" fall back to the Common Program Files location.
                if (BindAccountServiceAssembliesInternal(milarexAccountServicesSearchDir, out createdProcess))
                {
                    return true;
                }
                else
                {
                    string commonProgramFiles = null;
                    try
                    {
                        commonProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    }
                    catch (Exception e)
                    {
                        _log.Critical(e, "Exception when trying to obtain common program files path");
                    }

                    if (string.IsNullOrEmpty(commonProgramFiles))
                    {
                        _log.Error("Failed to obtain common program files path");

                        // Clear the in-progress flag and wake waiters; the finally block below
                        // repeats this, which has no extra effect.
                        lock (_accessMutex)
                        {
                            _assemblyPathBindingInProgress = false;
                            _assemblyPathBindingAttemptCompletedEvent.Set();
                        }

                        return false;
                    }

                    // Default location, for example
                    // "<CommonProgramFiles>\Milarex\MilarexAccountServices".
                    milarexAccountServicesSearchDir = Path.Combine(commonProgramFiles, "Milarex", "MilarexAccountServices");
                    return BindAccountServiceAssembliesInternal(milarexAccountServicesSearchDir, out createdProcess);
                }
            }
            finally
            {
                // Runs on every exit path after the claim, so waiting threads are always released
                // and can retry or take the bound fast path.
                lock (_accessMutex)
                {
                    _assemblyPathBindingInProgress = false;
                    _assemblyPathBindingAttemptCompletedEvent.Set();
                }
            }
        }

        /// <summary>
        /// Validates one candidate directory, records its assemblies, installs the resolver and
        /// connects; returns true only when all of these succeed.
        /// </summary>
        private static bool BindAccountServiceAssembliesInternal(string milarexAccountServicesInstallDir, out Process brokerProcess)
        {
            brokerProcess = null;
            if (string.IsNullOrEmpty(milarexAccountServicesInstallDir))
            {
                return false;
            }

            if (!Directory.Exists(milarexAccountServicesInstallDir))
            {
                _log.Trace("The Milarex Account Services install directory at path \"{0}\" is inaccessible or doesn't exist.", milarexAccountServicesInstallDir);
                return false;
            }

            // Enumerate the 'root' assemblies
            List<string> rootAssemblyPaths = null;
            List<string> satelliteResourceAssemblyPaths = null;
            try
            {
                // The DLLs that should be loaded into the root app domain are the ones in the install folder itself.
                rootAssemblyPaths = Directory.EnumerateFiles(milarexAccountServicesInstallDir, "*.dll").ToList();

                // The satellite resource assemblies for the broker interfaces should be located exclusively in subdirectories.
                // The enumeration is recursive in case culture subdirectories also have culture subdirectories!
                satelliteResourceAssemblyPaths = Directory.EnumerateFiles(milarexAccountServicesInstallDir, "*.resources.dll", System.IO.SearchOption.AllDirectories).ToList();
            }
            catch(Exception e)
            {
                _log.Critical(e, "Unhandled exception when enumerating Milarex Account Services assemblies.");
            }

            // Satellite paths may be empty, but at least one top-level DLL is required.
            if (rootAssemblyPaths == null || satelliteResourceAssemblyPaths == null || !rootAssemblyPaths.Any())
            {
                _log.Error("Failed to locate Milarex Account Services assemblies on search path \"{0}\".", milarexAccountServicesInstallDir);
                return false;
            }

            _milarexAccountServicesInstallDir = milarexAccountServicesInstallDir;
            // Keyed by bare file name, case-insensitively, so the resolver can match a requested
            // simple name plus ".dll".
            _milarexAccountAssemblyNamesToPaths = rootAssemblyPaths.ToDictionary(x => Path.GetFileName(x), StringComparer.OrdinalIgnoreCase);
            _milarexAccountSatelliteResourceAssemblyPaths = satelliteResourceAssemblyPaths;

            // Registered before the connector is created so that any assembly loads during
            // creation and connection can be resolved from this directory.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

            // Obtain or crate a services object
            if(!CreateServicesObject(out _serviceConnector, out brokerProcess))
            {
                // Undo the hook on failure; removing a new delegate to the same static method
                // detaches the one added above.
                lock (_accessMutex)
                {
                    _serviceConnector = null;
                    brokerProcess = null;
                    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
                }

                return false;
            }

            lock (_accessMutex)
            {
                _boundAssemblyPath = true;
                // The thread running this attempt is the first reference.
                _boundAssemblyReferenceCount = 1;
            }

            return true;
        }

        // Call this when a client has finished using/ accessing Milarex account services.
        public static void UnbindAccountServiceAssemblies()
        {
            lock (_accessMutex)
            {
                if (!_boundAssemblyPath)
                {
                    _log.Error("UnbindAccountServiceAssemblies called when assemblies not bound.");
                    return;
                }

                // Teardown happens only when the last outstanding bind is released.
                _boundAssemblyReferenceCount--;
                if (_boundAssemblyReferenceCount > 0)
                {
                    return;
                }

                _boundAssemblyPath = false;

                // Disconnect and dispose while still holding the lock, so a concurrent bind cannot
                // see a half-torn-down connector.
                _serviceConnector.DisconnectFromBroker();
                _serviceConnector.Dispose();
                _serviceConnector = null;

                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
            }
        }

        /// <summary>
        /// Builds a connector from the recorded install directory, server override and logger, and
        /// returns it only if ConnectToBroker succeeds.
        /// </summary>
        private static bool CreateServicesObject(out MilarexAccountServiceConnector serviceConnector, out Process brokerProcess)
        {
            brokerProcess = null;

            serviceConnector = new MilarexAccountServiceConnector(_milarexAccountServicesInstallDir,
                                                                 _milarexAccountServerAddressOverride,
                                                                 _log);
            bool successfulConnection = serviceConnector.ConnectToBroker(out brokerProcess);
            if (!successfulConnection)
            {
                _log.Error("Failed to connect to the Milarex Account Services broker.");

                serviceConnector = null;
                brokerProcess = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves failed loads in two ways: satellite resources through their owning assembly's
        /// location and a culture fallback chain, and other assemblies by file-name lookup in the
        /// install directory. Returning null leaves the load to other handlers or the runtime.
        /// </summary>
        private static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // What's being requested?
            AssemblyName assemblyName = new AssemblyName(args.Name);
            // For example, "Foo.resources, Culture=fr-CA" becomes "Foo.resources.dll".
            string assemblyNameStr = assemblyName.Name + ".dll";

            string requestingAssemblyPath = args.RequestingAssembly != null ? args.RequestingAssembly.Location : string.Empty;

            // If it's a satellite resource assembly, see if we can find it in the culture path derived from assemblyName
            if (assemblyNameStr.EndsWith(".resources.dll"))
            {
                // "Foo.resources.dll" becomes "Foo.dll", the assembly that owns the resources.
                string owningAssemblyName = assemblyNameStr.Replace(".resources.dll", ".dll");

                // Is the parent assembly loaded such that we can extract its path?
                Assembly owningAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => !x.IsDynamic && x.Location.EndsWith(owningAssemblyName));
                if (owningAssembly == null)
                {
                    // This isn't one of our assemblies. No dice.
                    return null;
                }

                // Is it loaded from the path we think we should have things loaded from?
                string owningAssemblyDir = Path.GetDirectoryName(owningAssembly.Location);
                // Only serve resources for assemblies loaded from the bound install directory
                // itself, not from its subfolders or elsewhere.
                if (!string.Equals(_milarexAccountServicesInstallDir, owningAssemblyDir, StringComparison.OrdinalIgnoreCase))
                {
                    // Not one of our assemblies - or not on this search path.
                    return null;
                }

                // We have enumerated all required satellite resources at this point so we just have to find, load and return it.
                CultureInfo culture = assemblyName.CultureInfo ?? Thread.CurrentThread.CurrentCulture;

                // Walks parent cultures; fr-CA tries "fr-CA\Foo.resources.dll", then
                // "fr\Foo.resources.dll", then stops at the invariant culture. A request whose
                // culture is neutral starts at the invariant culture and tries nothing.
                while (culture != CultureInfo.InvariantCulture)
                {
                    string resourceAssemblyPathSuffix = Path.Combine(culture.Name, assemblyNameStr);
                    // Matches by path suffix against the list enumerated at bind time, so the
                    // culture folder may sit at any depth.
                    string resourceAssemblyPath = _milarexAccountSatelliteResourceAssemblyPaths.FirstOrDefault(x => x.EndsWith(resourceAssemblyPathSuffix));

                    if (!string.IsNullOrEmpty(resourceAssemblyPath))
                    {
                        // There may be an existing instance to pick up...
                        Assembly assembly = null;
                        try
                        {
                            assembly = LoadAssembly(resourceAssemblyPath);
                        }
                        catch (Exception e)
                        {
                            _log.Error(e, "Failed to load satellite assembly reference from \"{0}\" to \"{1}\". The target assembly was found at location \"{2}\" but could not be loaded.", requestingAssemblyPath, assemblyName, resourceAssemblyPath);
                        }
                        // A load failure at one culture level falls through to the parent culture.
                        if (assembly != null)
                        {
                            return assembly;
                        }
                    }

                    culture = culture.Parent;
                }

                return null;
            }
            else
            {
                string resourceAssemblyPath;
                // Only file names found in the top level of the install directory are served.
                if (!_milarexAccountAssemblyNamesToPaths.TryGetValue(assemblyNameStr, out resourceAssemblyPath))
                {
                    // This is not an assembly with an expected file name
                    return null;
                }

                // There may be an existing instance to pick up...
                try
                {
                    return LoadAssembly(resourceAssemblyPath);
                }
                catch (Exception e)
                {
                    _log.Error(e, "Failed to load assembly reference from \"{0}\" to \"{1}\". The target assembly was found at location \"{2}\" but could not be loaded.", requestingAssemblyPath, assemblyName, resourceAssemblyPath);
                }
            }

            return null;
        }

        /// <summary>
        /// Reuses an assembly already loaded from the same path, compared case-insensitively,
        /// before calling Assembly.LoadFile, so the resolver never loads the same file a second
        /// time.
        /// </summary>
        private static Assembly LoadAssembly(string assemblyPath)
        {
            Assembly loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => !x.IsDynamic && string.Equals(x.Location, assemblyPath, StringComparison.OrdinalIgnoreCase));
            if (loadedAssembly != null)
            {
                return loadedAssembly;
            }

            return Assembly.LoadFile(assemblyPath);
        }
    }
}
