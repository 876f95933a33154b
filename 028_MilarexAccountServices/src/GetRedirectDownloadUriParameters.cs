using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Parameters for GetRedirectedDownloadUri.
    /// </summary>
    [DataContract]
    public class GetRedirectDownloadUriParameters
    {
        /// <summary>
        /// The download that we want to get the redirected file download uri for.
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
        /// <param name="downloadUri">The download that you want to get the redirected file download uri for.</param>
        public GetRedirectDownloadUriParameters(string downloadUri)
        {
            // Stored without validation, so null or an empty string is accepted here.
            // RequestInitiator keeps its Automated default unless the caller sets it after
            // construction.
            DownloadUri = downloadUri;
        }
    }
}
