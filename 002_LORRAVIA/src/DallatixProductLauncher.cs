/*
 * Finds installed applications of a fixed set of products by probing registry install keys across
 * a range of versions, and can start the newest one found. A static table maps each eProducts
 * value to a ProductInfo holding its registry name, version range, executable names and an
 * optional older ProductInfo to fall back on. Public calls resolve an application to its owning
 * ProductInfo and search versions from newest to oldest. They then join the found install folder
 * with the executable name of whichever ProductInfo matched. Not finding an install gives null
 * plus a user-facing message in the out parameter, while a misconfigured table throws
 * InvalidOperationException.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Alphaleonis.Win32.Filesystem;

namespace LORRAVIA
{
    public static class DallatixProductLauncher
    {
        public enum eProducts
        {
            RSData = 0,
            RS2 = 1,
            Slide2 = 2,
            Rocfall2 = 3
        }

        public enum eApplications
        {
            RSData = 0,
            RS2Modeller = 1,
            RS2Engine = 2,
            RS2Interpreter = 3,
            Slide2Modeller = 4,
            Slide2Engine = 5,
            Slide2Interpreter = 6,
            Rocfall2Modeller = 7
        }

        /// <summary>
        /// Lets the search start this many versions above lastKnownVersion, so newer installs are
        /// found without editing the table; for eProducts.RS2 probing begins at 11 + 5 = 16.
        /// </summary>
        private static readonly int _maxVersionForwardToCheck = 5;
        /// <summary>
        /// Filled once by the static constructor and only read afterwards; field initializers run
        /// before the constructor body, so the dictionary exists when it is filled.
        /// </summary>
        private static readonly Dictionary<eProducts, ProductInfo> productToProductInfo = new Dictionary<eProducts, ProductInfo>();

        static DallatixProductLauncher()
        {
            productToProductInfo[eProducts.RSData] 
                = new ProductInfo(1, 1, "RSData", 
                new ReadOnlyDictionary<eApplications, string>(new Dictionary<eApplications, string>
                    {
                        { eApplications.RSData, "RSData.exe" }
                    }));

            // The historical entry is searched only after every version from 16 down to 10 fails,
            // and if version 9 is found under it, its own executable names (Phase2.exe rather than
            // RS2.exe) are used.
            productToProductInfo[eProducts.RS2]
                = new ProductInfo(lastKnownVersion: 11, oldestAllowableVersion: 10, productRegistryName: "RS2",
                applications: new ReadOnlyDictionary<eApplications, string>(new Dictionary<eApplications, string>
                {
                    { eApplications.RS2Modeller, "RS2.exe" },
                    { eApplications.RS2Interpreter, "Interpret.exe" },
                    { eApplications.RS2Engine, "feawin.exe"}
                }),
                historicalProductInfo: new ProductInfo(lastKnownVersion: 9, oldestAllowableVersion: 9, productRegistryName: "Phase2",
                applications: new ReadOnlyDictionary<eApplications, string>(new Dictionary<eApplications, string>
                {
                    { eApplications.RS2Modeller, "Phase2.exe" },
                    { eApplications.RS2Interpreter, "Interpret.exe" },
                    { eApplications.RS2Engine, "feawin.exe"}
                })));

            // The display name used in error messages differs here from the registry name "Slide",
            // which is what the registry key is built from.
            productToProductInfo[eProducts.Slide2]
                = new ProductInfo(lastKnownVersion: 9, oldestAllowableVersion: 7, productRegistryName: "Slide",
                applications: new ReadOnlyDictionary<eApplications, string>(new Dictionary<eApplications, string>
                {
                    { eApplications.Slide2Modeller, "Slide.exe" },
                    { eApplications.Slide2Interpreter, "SlideInterpret.exe" },
                    { eApplications.Slide2Engine, "aslidew.exe"}
                }),
                null,
                humanFreindlyName: "Slide2");
            
            productToProductInfo[eProducts.Rocfall2]
                = new ProductInfo(lastKnownVersion: 8, oldestAllowableVersion: 4, productRegistryName: "Rocfall",
                applications: new ReadOnlyDictionary<eApplications, string>(new Dictionary<eApplications, string>
                {
                    { eApplications.Rocfall2Modeller, "Rocfall.exe" }
                }),
                humanFreindlyName: "Rocfall2");
        }

        /// <summary>
        /// With startProcess false the Process is configured but not started, so the caller can
        /// adjust it and call Start itself. The working directory is the executable's own folder.
        /// An exception while starting, or Start returning false, yields null and the product's
        /// error message.
        /// </summary>
        public static Process LaunchLatestDallatixApplication(eApplications appToLaunch, out string errorMessage, string args=null, bool startProcess=true)
        {
            var exePath = GetLatestDallatixApplicationPath(appToLaunch, out errorMessage);
            if (exePath == null)
            {
                return null;
            }

            Process process = new Process();
            try
            {
                process.StartInfo.FileName = exePath;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
                process.StartInfo.Arguments = args;
                // Start is evaluated only when startProcess is true, because && stops on a false
                // left side.
                if (startProcess && !process.Start())
                {
                    process.Dispose();                    
                    var prodInfo = GetProdInfo(appToLaunch);
                    errorMessage = GetErrorMessage(prodInfo);
                    return null;
                }
            }
            catch
            {
                var prodInfo = GetProdInfo(appToLaunch);
                errorMessage = GetErrorMessage(prodInfo);
                return null;
            }
            return process;
        }

        /// <summary>
        /// Returns the full executable path for the newest installed version, using the executable
        /// name of the ProductInfo that matched, which may be the historical one. Throws when the
        /// matched ProductInfo has no executable for the application; returns null with a message
        /// when nothing is installed.
        /// </summary>
        public static string GetLatestDallatixApplicationPath(eApplications appToLaunch, out string errorMessage)
        {
            var prodInfo = GetProdInfo(appToLaunch);
            var prodInstallPath = GetLatestDallatixProductInstallPath(prodInfo, out ProductInfo dummyProdInfo);
            if (prodInstallPath != null)
            {
                string exePathSuffix;
                if (dummyProdInfo == null
                    || dummyProdInfo.applications == null 
                    || !dummyProdInfo.applications.TryGetValue(appToLaunch, out exePathSuffix)
                    || String.IsNullOrEmpty(exePathSuffix))
                {
                    throw new InvalidOperationException("DallatixProductLauncher has not been configured correctly for this usage");
                }
                errorMessage = null;
                // Joined with a single backslash; the registry value is used exactly as stored.
                return prodInstallPath + "\\" + exePathSuffix;
            }
            else
            {
                errorMessage = GetErrorMessage(prodInfo);
                return null;
            }
        }

        public static string GetLatestDallatixProductInstallPath(eProducts product, out string errorMessage)
        {
            ProductInfo prodInfo;
            if (!productToProductInfo.TryGetValue(product, out prodInfo))
            {
                throw new InvalidOperationException("DallatixProductLauncher has not been configured correctly for this usage");
            }

            var prodInstallPath = GetLatestDallatixProductInstallPath(prodInfo, out ProductInfo dummyProdInfo);
            // errorMessage is null exactly when a path was found.
            errorMessage = prodInstallPath == null ? GetErrorMessage(prodInfo) : null;
            return prodInstallPath;
        }

        /// <summary>
        /// Uses humanFreindlyName, which falls back to the registry name, so eProducts.RSData
        /// reports "RSData".
        /// </summary>
        private static string GetErrorMessage(ProductInfo prodInfo)
        {
            return prodInfo.humanFreindlyName + " could not be found, or could not be opened. Ensure you have " + prodInfo.humanFreindlyName + " installed correctly. Please visit www.geotech-vendor.example for more information.";
        }

        /// <summary>
        /// Picks the first table entry whose top-level applications map holds the app; historical
        /// entries are not consulted. With no match FirstOrDefault yields a default pair whose
        /// Value is null, which triggers the exception.
        /// </summary>
        private static ProductInfo GetProdInfo(eApplications app)
        {
            ProductInfo prodInfo = productToProductInfo.FirstOrDefault(x => x.Value.applications.ContainsKey(app)).Value;
            if (prodInfo == null)
            {
                throw new InvalidOperationException("DallatixProductLauncher has not been configured correctly for this usage");
            }
            return prodInfo;
        }

        /// <summary>
        /// Probes versions from lastKnownVersion + 5 down to oldestAllowableVersion, so the newest
        /// install wins; for eProducts.Rocfall2 that is 13 down to 4. If none is found it recurses
        /// into historicalProductInfo and reports null only when the whole chain is exhausted.
        /// </summary>
        private static string GetLatestDallatixProductInstallPath(ProductInfo prodInfo, out ProductInfo prodInfoThatWasFound)
        {
            for (int i = prodInfo.lastKnownVersion + _maxVersionForwardToCheck; i >= prodInfo.oldestAllowableVersion; i--)
            {
                var installPath = GetDallatixProductInstallPath(prodInfo.productRegistryName, i);
                if (installPath != null)
                {
                    prodInfoThatWasFound = prodInfo;
                    return installPath;
                }
            }

            if (prodInfo.historicalProductInfo != null)
            {
                return GetLatestDallatixProductInstallPath(prodInfo.historicalProductInfo, out prodInfoThatWasFound);
            }

            prodInfoThatWasFound = null;
            return null;
        }

        private static string GetDallatixProductInstallPath(string productName, int productVersion)
        {
            // Whole versions are written with one decimal in invariant culture, so 11 becomes
            // "11.0" regardless of the user's locale.
            return GetDallatixProductInstallPath(productName, productVersion.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Static readonly fields initialize in textual order, so each path must be declared after
        /// the ones it builds on; otherwise the earlier field would still be null and drop out of
        /// the concatenation.
        /// </summary>
        public static class RegistryConstants
        {
            public static readonly string localMachineRoot = "HKEY_LOCAL_MACHINE";
            public static readonly string localMachineSoftware = localMachineRoot + "\\Software";
            public static readonly string dallatixSoftware = localMachineSoftware + "\\Dallatix";
            public static readonly string installValue = "install";
        }
        
        private static string GetDallatixProductInstallPath(string productName, string productVersion)
        {
            // Reads HKLM\Software\Dallatix\<name> <version>, for example "RS2 11.0", value
            // "install". Registry.GetValue returns null when the key is missing and "" when only
            // the value is missing; both count as not installed.
            string path = (string)Registry.GetValue(RegistryConstants.dallatixSoftware + "\\" + productName + " " + productVersion, RegistryConstants.installValue, "");
            return string.IsNullOrWhiteSpace(path) ? null : path;
        }        

        /// <summary>
        /// Immutable description of one product; humanFreindlyName defaults to productRegistryName
        /// when not given, and both versions default to 1.
        /// </summary>
        private class ProductInfo
        {
            public readonly int lastKnownVersion = 1;
            public readonly int oldestAllowableVersion = 1;
            public readonly string productRegistryName;
            public readonly ReadOnlyDictionary<eApplications, string> applications;
            public readonly ProductInfo historicalProductInfo;
            public readonly string humanFreindlyName;

            public ProductInfo(int lastKnownVersion=1, int oldestAllowableVersion = 1, string productRegistryName = null, ReadOnlyDictionary<eApplications, string> applications = null, 
                ProductInfo historicalProductInfo = null, string humanFreindlyName = null)
            {
                this.lastKnownVersion = lastKnownVersion;
                this.oldestAllowableVersion = oldestAllowableVersion;
                this.productRegistryName = productRegistryName;
                this.applications = applications;
                this.historicalProductInfo = historicalProductInfo;
                this.humanFreindlyName = humanFreindlyName ?? productRegistryName;
            }
        }
    }
}
