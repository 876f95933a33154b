/*
 * Extends the download summary with access uris, sizes and SHA-512 hashes for three items: the
 * download file, the install script and the compatibility checker. It also adds a JOSE manifest
 * string and a list of localized descriptions.
 */
using System;
using System.Collections.Generic;

namespace Milarex.AccountServices
{
    public interface IMilarexDownloadInfoFull : IDisposable, IMilarexDownloadInfo
    {
        string DownloadAccessUri { get; }

        [Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(DownloadAccessUri)", true)]
        string RedirectDownloadUri { get; }

        string JoseManifest { get; }

        /// <summary>
        /// As an int, this value cannot report a size above int.MaxValue bytes, which is about 2
        /// GiB.
        /// </summary>
        int DownloadSizeInBytes { get; }

        /// <summary>
        /// The Obsolete attribute is set to error, so any reference to this member fails to build;
        /// read DownloadFileSha512 instead.
        /// </summary>
        [Obsolete("Replaced by Sha512", true)]
        string DownloadFileMd5 { get; }

        string DownloadFileSha512 { get; }

        string InstallScriptAccessUri { get; }

        [Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(InstallScriptAccessUri)", true)]
        string RedirectInstallScriptUri { get; }

        /// <summary>
        /// This size is nullable, unlike DownloadSizeInBytes, so it can be absent;
        /// CompatibilityCheckerSizeInBytes is nullable in the same way.
        /// </summary>
        int? InstallScriptSizeInBytes { get; }

        [Obsolete("Replaced by Sha512", true)]
        string InstallScriptMd5 { get; }

        string InstallScriptSha512 { get; }

        string CompatibilityCheckerAccessUri { get; }

        [Obsolete("Use IMilarexAccountDownloadService.GetRedirectDownloadUri(CompatibilityCheckerAccessUri)", true)]
        string RedirectCompatibilityCheckerUri { get; }

        int? CompatibilityCheckerSizeInBytes { get; }

        string CompatibilityCheckerSha512 { get; }

        List<IMilarexDownloadDescription> Description { get; }
    }
}
