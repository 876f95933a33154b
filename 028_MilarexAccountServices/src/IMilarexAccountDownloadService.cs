/*
 * Asynchronous contract for browsing downloads. It lists channels, lists the downloads in a
 * channel given the channel's uri, and fetches the full details of one download given its uri. It
 * also lists the user's downloads, reads the download rules and resolves redirect uris. Each query
 * except the redirect lookup has both a plain overload and one that takes a parameters object.
 * Property changes are reported through INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Milarex.AccountServices
{
    public interface IMilarexAccountDownloadService : INotifyPropertyChanged
    {
        Task<List<IMilarexDownloadChannel>> GetDownloadChannels();

        Task<List<IMilarexDownloadChannel>> GetDownloadChannels(GetDownloadChannelsParameters parameters);

        Task<List<IMilarexDownloadInfo>> GetDownloadsFromChannel(string downloadChannelUri);

        Task<List<IMilarexDownloadInfo>> GetDownloadsFromChannel(GetDownloadsFromChannelParameters parameters);

        Task<IMilarexDownloadInfoFull> GetFullDownloadInfoFromDownload(string downloadUri);

        Task<IMilarexDownloadInfoFull> GetFullDownloadInfoFromDownload(GetFullDownloadInfoFromDownloadParameters parameters);

        Task<List<IMilarexDownloadInfo>> GetDownloadsForUser();

        Task<List<IMilarexDownloadInfo>> GetDownloadsForUser(GetDownloadsForUserParameters parameters);

        Task<IMilarexDownloadRules> GetDownloadRules();

        Task<IMilarexDownloadRules> GetDownloadRules(GetDownloadRulesParameters parameters);

        Task<string> GetRedirectDownloadUri(GetRedirectDownloadUriParameters parameters);
    }
}
