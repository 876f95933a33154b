using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for GetFullDownloadInfoFromDownload.
    /// </summary>
    [DataContract]
    public class GetFullDownloadInfoFromDownloadParameters
    {
        /// <summary>
        /// The download that you are attempting to get full information for.
        /// </summary>
        [DataMember]
        public string DownloadUri { get; set; }

        /// <summary>
        /// Denotes whether the request comes from a user interaction or an automated request.
        /// </summary>
        [DataMember]
        public RequestInitiator RequestInitiator { get; set; } = RequestInitiator.Automated;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="downloadUri">The download that you are attempting to get full information for.</param>
        public GetFullDownloadInfoFromDownloadParameters(string downloadUri)
        {
            // Stored without validation, so null or an empty string passes through unchanged.
            // RequestInitiator keeps its Automated default unless set after construction, which
            // matters for calls made from a user action.
            DownloadUri = downloadUri;
        }
    }
}
