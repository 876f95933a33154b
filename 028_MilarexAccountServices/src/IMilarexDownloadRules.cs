/*
 * Disposable flags stating whether downloads and special builds are enabled.
 */
using System;

namespace Milarex.AccountServices
{
    public interface IMilarexDownloadRules : IDisposable
    {
        bool DownloadsEnabled { get; }
        bool DownloadSpecialBuilds { get; }
    }
}
