using System;
using System.Collections.Generic;
using Milarex.Libraries.Logging;
using Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Mutable record filled by its creator. MilarexDownloadRulesInstance reads these flags
    /// through on every access.
    /// </summary>
    internal class MilarexDownloadRules
    {
        private MilarexAccountServiceConnector _serviceConnector;
        private ILogger _log;

        public MilarexDownloadRules(MilarexAccountServiceConnector serviceConnector, ILogger log)
        {
            _log = log;
            _serviceConnector = serviceConnector;
        }

        /// <summary>
        /// Both flags are false until assigned.
        /// </summary>
        public bool DownloadsEnabled { get; set; }
        public bool DownloadSpecialBuilds { get; set; }
    }

    /// <summary>
    /// Mutable record read through by MilarexDownloadChannelInstance. Both URIs are unparsed
    /// strings and are null until set.
    /// </summary>
    internal class MilarexDownloadChannel
    {
        private MilarexAccountServiceConnector _serviceConnector;
        private ILogger _log;

        public MilarexDownloadChannel(MilarexAccountServiceConnector serviceConnector, ILogger log)
        {
            _log = log;
            _serviceConnector = serviceConnector;
        }

        public string DownloadsUri { get; set; }
        public string DownloadsListUri { get; set; }
    }

    /// <summary>
    /// Contains identifying information about a download.
    /// </summary>
    internal class MilarexDownloadInfo
    {
        /// <summary>
        /// Known DevelopmentStream values. The property is a free string and is never checked
        /// against these.
        /// </summary>
        public const string Stable = "Stable";
        public const string Testing = "Testing";
        public const string Development = "Development";
        public const string Unknown = "Unknown";

        /// <summary>
        /// Unique download file ID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The ID of the item as listed in the globalId tag in the downloads list.
        /// </summary>
        public string GlobalId { get; set; }

        /// <summary>
        /// IDs that the download can be installed with.
        /// </summary>
        public List<string> ApplicationIds { get; set; }

        /// <summary>
        /// Web address to download an icon that illustrates the download.
        /// </summary>
        public string IconUri { get; set; }

        /// <summary>
        /// Build ID that this download should be compatible with.
        /// </summary>
        public string ForBuildId { get; set; }

        /// <summary>
        /// Download name for the downloaded file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The type or range of software that this download should apply to.
        /// </summary>
        public string ProductFamily { get; set; }

        /// <summary>
        /// Software development stream this will be installed with. Such as "Stable" or "Testing".
        /// </summary>
        public string DevelopmentStream { get; set; }

        /// <summary>
        /// Software version number that this download is intended to be installed with.
        /// </summary>
        public string VersionNumber { get; set; }

        /// <summary>
        /// Software user friendly version name that this download is intended to be installed with.
        /// </summary>
        public string VersionName { get; set; }

        /// <summary>
        /// Software build ID.
        /// </summary>
        public string BuildId { get; set; }

        /// <summary>
        /// Software build name.
        /// </summary>
        public string BuildName { get; set; }

        /// <summary>
        /// The release level or origin this download has come from.
        /// </summary>
        public string ReleaseLevel { get; set; }

        /// <summary>
        /// This download is for an add-on.
        /// </summary>
        public bool IsAddOn { get; set; }

        /// <summary>
        /// Only a single version of this software can be installed.
        /// </summary>
        public bool IsSingleInstallOnly { get; set; }

        public bool IsToxic { get; set; }

        /// <summary>
        /// The software can be installed automatically.
        /// </summary>
        public bool CanAutoInstall { get; set; }

        /// <summary>
        /// Stored as a raw string and never parsed here.
        /// </summary>
        public string Uri {get;set;}

        /// <summary>
        /// Maps a string key to a list of dependencies. It is null until assigned.
        /// </summary>
        public Dictionary<string, List<IMilarexDownloadDependency>> Dependencies { get; set; }

        /// <summary>
        /// DateTime.MinValue when never assigned, like the other DateTime properties below.
        /// </summary>
        public DateTime Maintenance { get; set; }

        public bool IsUserSpecificDownload { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public DateTime Created { get; set; }
    }

    /// <summary>
    /// Adds file access details. The session id captured at construction is used for each redirect
    /// lookup below.
    /// </summary>
    internal class MilarexDownloadInfoFull : MilarexDownloadInfo
    {
        /// <summary>
        /// Fixed at construction, so a record always resolves redirects through the session it was
        /// created for.
        /// </summary>
        private readonly int _sessionId;
        private readonly MilarexAccountServiceConnector _serviceConnector;
        private readonly ILogger _log;

        public MilarexDownloadInfoFull(MilarexAccountServiceConnector serviceConnector, ILogger log, int sessionId)
        {
            _sessionId = sessionId;
            _log = log;
            _serviceConnector = serviceConnector;
        }

        /// <summary>
        /// A web address this object can be downloaded from.
        /// </summary>
        public string DownloadAccessUri { get; set; }

        /// <summary>
        /// Each read makes a new service call and blocks until it returns. A service failure is
        /// thrown as the original exception through ResultWithExceptionRethrowing, not as an
        /// AggregateException.
        /// </summary>
        [Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(DownloadAccessUri)", true)]
        public string RedirectDownloadUri => _serviceConnector.GetRedirectDownloadUri(_sessionId, DownloadAccessUri).ResultWithExceptionRethrowing();

        /// <summary>
        /// Stored exactly as received.
        /// </summary>
        public string JoseManifest { get; set; }

        /// <summary>
        /// Size of the download in bytes when downloaded.
        /// </summary>
        public int DownloadSizeInBytes { get; set; }

        /// <summary>
        /// A MD5 hash of the download.
        /// </summary>
        public string DownloadFileMd5 { get; set; }

        /// <summary>
        /// A Sha512 hash of the download.
        /// </summary>
        public string DownloadFileSha512 { get; set; }

        /// <summary>
        /// A web address this object's install script can be downloaded from.
        /// </summary>
        public string InstallScriptAccessUri { get; set; }

        /// <summary>
        /// A web address this object's install script can be downloaded from.
        /// </summary>
        [Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(InstallScriptAccessUri)", true)]
        public string RedirectInstallScriptUri => _serviceConnector.GetRedirectDownloadUri(_sessionId, InstallScriptAccessUri).ResultWithExceptionRethrowing();

        /// <summary>
        /// Size of the install script in bytes when downloaded. Null if unknown.
        /// </summary>
        public int? InstallScriptSizeInBytes { get; set; }

        /// <summary>
        /// A MD5 hash of the install script. Null if unknown.
        /// </summary>
        public string InstallScriptMd5 { get; set; }

        /// <summary>
        /// A Sha512 hash of the install script. Null if unknown.
        /// </summary>
        public string InstallScriptSha512 { get; set; }

        /// <summary>
        /// A web address this object's compatibility checker can be downloaded from. Null if unknown.
        /// </summary>
        public string CompatibilityCheckerAccessUri { get; set; }

        /// <summary>
        /// A web address this object's compatibility checker can be downloaded from.
        /// </summary>
        [Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(CompatibilityCheckerAccessUri)", true)]
        public string RedirectCompatibilityCheckerUri => _serviceConnector.GetRedirectDownloadUri(_sessionId, CompatibilityCheckerAccessUri).ResultWithExceptionRethrowing();

        /// <summary>
        /// Size of the compatibility checker in bytes when downloaded. Null if unknown.
        /// </summary>
        public int? CompatibilityCheckerSizeInBytes { get; set; }

        /// <summary>
        /// A Sha512 hash of the compatibility checker. Null if unknown.
        /// </summary>
        public string CompatibilityCheckerSha512 { get; set; }

        /// <summary>
        /// Null until assigned. The instance wrapper returns this same list.
        /// </summary>
        public List<IMilarexDownloadDescription> Description { get; set; }
    }
}
