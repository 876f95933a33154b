namespace Milarex.AccountServices
{
    /// <summary>
    /// A dependency of one download, grouped by key in IMilarexDownloadInfo.Dependencies.
    /// </summary>
    public interface IMilarexDownloadDependency
    {
        string Name { get; }
        string BuildName { get; }

        string Matches { get; }

        string Version { get; }

        string BuildId { get; }

        string Will { get; }
    }
}
