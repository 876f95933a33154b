using System;
using Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Read-only view over a download channel. Each property reads the wrapped object on every
    /// access, so later changes to it show through. Dispose releases nothing.
    /// </summary>
    internal class MilarexDownloadChannelInstance : BrokerDisposableBase, IMilarexDownloadChannel
    {
        private MilarexDownloadChannel _channel;

        public MilarexDownloadChannelInstance(MilarexDownloadChannel channel)
        {
            _channel = channel;
        }

        public string DownloadsUri => _channel.DownloadsUri;

        public string DownloadsListUri => _channel.DownloadsListUri;
    }

    /// <summary>
    /// Read-through view of the download rules. Both flags reflect the wrapped object at the moment
    /// they are read.
    /// </summary>
    internal class MilarexDownloadRulesInstance : BrokerDisposableBase, IMilarexDownloadRules
    {
        private MilarexDownloadRules _rules;

        public MilarexDownloadRulesInstance(MilarexDownloadRules rules)
        {
            _rules = rules;
        }

        public bool DownloadsEnabled => _rules.DownloadsEnabled;
        public bool DownloadSpecialBuilds => _rules.DownloadSpecialBuilds;
    }

    /// <summary>
    /// Contains identifying information about a download.
    /// </summary>
    internal class MilarexDownloadInfoInstance : BrokerDisposableBase, IMilarexDownloadInfo
    {
        /// <summary>
        /// Held by reference, not copied. Every property below reads the wrapped record on each
        /// access.
        /// </summary>
        private MilarexDownloadInfo _download;

        public MilarexDownloadInfoInstance(MilarexDownloadInfo download)
        {
            _download = download;
        }

        /// <summary>
        /// Unique download file ID.
        /// </summary>
        public string Id => _download.Id;

        /// <summary>
        /// The ID of the item as listed in the globalId tag in the downloads list.
        /// </summary>
        public string GlobalId => _download.GlobalId;

        /// <summary>
        /// IDs that the download can be installed with.
        /// </summary>
        public System.Collections.Generic.List<string> ApplicationIds => _download.ApplicationIds;

        /// <summary>
        /// Web address to download an icon that illustrates the download.
        /// </summary>
        public string IconUri => _download.IconUri;

        /// <summary>
        /// Build ID that this download should be compatible with.
        /// </summary>
        public string ForBuildId => _download.ForBuildId;

        /// <summary>
        /// Download name for the downloaded file.
        /// </summary>
        public string Name => _download.Name;

        /// <summary>
        /// The type or range of software that this download should apply to.
        /// </summary>
        public string ProductFamily => _download.ProductFamily;

        /// <summary>
        /// Software development stream this will be installed with. Such as "Stable" or "Testing".
        /// </summary>
        public string DevelopmentStream => _download.DevelopmentStream;

        /// <summary>
        /// Software version number that this download is intended to be installed with.
        /// </summary>
        public string VersionNumber => _download.VersionNumber;

        /// <summary>
        /// Software user friendly version name that this download is intended to be installed with.
        /// </summary>
        public string VersionName => _download.VersionName;

        /// <summary>
        /// Software build ID.
        /// </summary>
        public string BuildId => _download.BuildId;

        /// <summary>
        /// Software build name.
        /// </summary>
        public string BuildName => _download.BuildName;

        /// <summary>
        /// The release level or origin this download has come from.
        /// </summary>
        public string ReleaseLevel => _download.ReleaseLevel;

        /// <summary>
        /// This download is for an add-on.
        /// </summary>
        public bool IsAddOn => _download.IsAddOn;

        /// <summary>
        /// Only a single version of this software can be installed.
        /// </summary>
        public bool IsSingleInstallOnly => _download.IsSingleInstallOnly;

        /// <summary>
        /// Passed through unchanged from the wrapped record.
        /// </summary>
        public bool IsToxic => _download.IsToxic;

        /// <summary>
        /// The software can be installed automatically.
        /// </summary>
        public bool CanAutoInstall => _download.CanAutoInstall;

        /// <summary>
        /// Returned as a raw string. It is not parsed or checked here.
        /// </summary>
        public string Uri => _download.Uri;

        /// <summary>
        /// The same dictionary instance as the wrapped record, so changes made by callers change
        /// the record. It is null if never assigned.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IMilarexDownloadDependency>> Dependencies => _download.Dependencies;

        /// <summary>
        /// A DateTime passed through without any time zone conversion. It is DateTime.MinValue when
        /// never assigned.
        /// </summary>
        public DateTime Maintenance => _download.Maintenance;

        /// <summary>
        /// These values come straight from the record, with no conversion here.
        /// </summary>
        public bool IsUserSpecificDownload => _download.IsUserSpecificDownload;
        public DateTime LastModifiedTime => _download.LastModifiedTime;
        public DateTime Created => _download.Created;
    }

    /// <summary>
    /// Keeps its own typed reference to the same object it gives the base, so the full-only
    /// properties below can be read without a cast.
    /// </summary>
    internal class MilarexDownloadInfoFullInstance : MilarexDownloadInfoInstance, IMilarexDownloadInfoFull, IMilarexDownloadInfo
    {
        private readonly MilarexDownloadInfoFull _download;

        /// <summary>
        /// The base stores this same instance as its MilarexDownloadInfo, so both views always
        /// agree.
        /// </summary>
        public MilarexDownloadInfoFullInstance(MilarexDownloadInfoFull download) : base(download)
        {
            _download = download;
        }

        /// <summary>
        /// A web address this object can be downloaded from.
        /// </summary>
        public string DownloadAccessUri => _download.DownloadAccessUri;

        /// <summary>
        /// The obsolete attribute is set to error, so any compiled use fails to build. Reading it
        /// by other means still triggers a blocking service call in the wrapped record.
        /// </summary>
        [System.Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(DownloadAccessUri)", true)]
        public string RedirectDownloadUri => _download.RedirectDownloadUri;

        /// <summary>
        /// Returned as stored. This wrapper does not parse or verify it.
        /// </summary>
        public string JoseManifest => _download.JoseManifest;

        /// <summary>
        /// Size of the download in bytes when downloaded.
        /// </summary>
        public int DownloadSizeInBytes => _download.DownloadSizeInBytes;

        /// <summary>
        /// A MD5 hash of the download.
        /// </summary>
        public string DownloadFileMd5 => _download.DownloadFileMd5;

        /// <summary>
        /// A Sha512 hash of the download.
        /// </summary>
        public string DownloadFileSha512 => _download.DownloadFileSha512;
        
        /// <summary>
        /// A web address this object's install script can be downloaded from.
        /// </summary>
        public string InstallScriptAccessUri => _download.InstallScriptAccessUri;

        /// <summary>
        /// A web address this object's install script can be downloaded from.
        /// </summary>
        [System.Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(InstallScriptAccessUri)", true)]
        public string RedirectInstallScriptUri => _download.RedirectInstallScriptUri;

        /// <summary>
        /// Size of the install script in bytes when downloaded. Null if unknown.
        /// </summary>
        public int? InstallScriptSizeInBytes => _download.InstallScriptSizeInBytes;

        /// <summary>
        /// A MD5 hash of the install script. Null if unknown.
        /// </summary>
        public string InstallScriptMd5 => _download.InstallScriptMd5;

        /// <summary>
        /// A Sha512 hash of the install script. Null if unknown.
        /// </summary>
        public string InstallScriptSha512 => _download.InstallScriptSha512;

        /// <summary>
        /// A web address this object's compatibility checker can be downloaded from. Null if unknown.
        /// </summary>
        public string CompatibilityCheckerAccessUri => _download.CompatibilityCheckerAccessUri;

        /// <summary>
        /// A web address this object's compatibility checker can be downloaded from.
        /// </summary>
        [System.Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(CompatibilityCheckerAccessUri)", true)]
        public string RedirectCompatibilityCheckerUri => _download.RedirectCompatibilityCheckerUri;

        /// <summary>
        /// Size of the compatibility checker in bytes when downloaded. Null if unknown.
        /// </summary>
        public int? CompatibilityCheckerSizeInBytes => _download.CompatibilityCheckerSizeInBytes;

        /// <summary>
        /// A Sha512 hash of the compatibility checker. Null if unknown.
        /// </summary>
        public string CompatibilityCheckerSha512 => _download.CompatibilityCheckerSha512;


        /// <summary>
        /// The same list instance as the wrapped record. It is null if never assigned.
        /// </summary>
        public System.Collections.Generic.List<IMilarexDownloadDescription> Description => _download.Description;
    }
}
