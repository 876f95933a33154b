using System;
using System.Net;

namespace LORRAVIA.WebUtility
{
    /// <summary>
    /// Checks on web addresses.
    /// </summary>
    public static class WebUtility
    {
        /// <summary>
        /// Milliseconds a reachability check waits for an answer.
        /// </summary>
        private const int TIMEOUT_MS = 10000;

        /// <summary>
        /// Whether the document at the address answers a HEAD request with a success status. A
        /// malformed address, a network error or an error status gives false.
        /// </summary>
        public static bool IsRemoteDocumentReachable(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return false;
            try
            {
                var request = WebRequest.Create(uri);
                request.Method = "HEAD";
                request.Timeout = TIMEOUT_MS;
                using (var response = request.GetResponse())
                {
                    if (response is HttpWebResponse http)
                        return (int)http.StatusCode >= 200 && (int)http.StatusCode < 400;
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }
    }
}
