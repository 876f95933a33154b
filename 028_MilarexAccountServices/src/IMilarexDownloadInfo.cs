/*
 * Disposable summary of one downloadable build: its ids, version and build naming, release flags,
 * uri, dependencies and timestamps.
 */
using System;
using System.Collections.Generic;

namespace Milarex.AccountServices
{
    public interface IMilarexDownloadInfo : IDisposable
    {
        string Id { get; }

        string GlobalId { get; }

        /// <summary>
        /// One download can be linked to several application ids.
        /// </summary>
        List<string> ApplicationIds { get; }

        string IconUri { get; }

        string ForBuildId { get; }

        string Name { get; }

        string ProductFamily { get; }

        string DevelopmentStream { get; }

        string VersionNumber { get; }

        string VersionName { get; }

        string BuildId { get; }

        string BuildName { get; }

        string ReleaseLevel { get; }

        bool IsAddOn { get; }

        bool IsSingleInstallOnly { get; }

        bool IsToxic { get; }

        bool CanAutoInstall { get; }

        string Uri { get; }

        /// <summary>
        /// Dependencies are grouped under string keys, and each key maps to a list of dependency
        /// entries.
        /// </summary>
        Dictionary<string, List<IMilarexDownloadDependency>> Dependencies { get; }

        DateTime Maintenance { get; }

        bool IsUserSpecificDownload { get; }

        DateTime LastModifiedTime { get; }

        DateTime Created { get; }
    }
}
