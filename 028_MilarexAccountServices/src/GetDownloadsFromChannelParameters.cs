using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for GetDownloadsFromChannel.
    /// </summary>
    [DataContract]
    public class GetDownloadsFromChannelParameters
    {
        /// <summary>
        /// The download channel to get downloads from.
        /// </summary>
        [DataMember]
        public string DownloadChannelUri { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; } = RequestInitiator.Automated;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="downloadChannelUri">The download channel to get downloads from.</param>
        public GetDownloadsFromChannelParameters(string downloadChannelUri)
        {
            // The value is stored as given; no null, empty or format check is made here, so a bad
            // channel is only found by whoever sends the request. RequestInitiator stays Automated
            // unless the caller sets it.
            DownloadChannelUri = downloadChannelUri;
        }
    }
}
