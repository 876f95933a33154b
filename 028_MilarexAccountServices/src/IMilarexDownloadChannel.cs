/*
 * Disposable download channel exposing two uri strings for its downloads.
 */
using System;

namespace Milarex.AccountServices
{
    public interface IMilarexDownloadChannel : IDisposable
    {
        string DownloadsUri { get; }
        string DownloadsListUri { get; }
    }
}
