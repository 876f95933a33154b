using System;

namespace LORRAVIA
{
    /// <summary>
    /// utility class to communicate cancellation request between services and it's creator
    /// </summary>
    public class RFCCancellationToken
    {
        /// <summary>
        /// Once set it is never cleared, so a token cannot be reused after cancellation.
        /// </summary>
        private Boolean _cancellationRequested;

        /// <summary>
        /// marks the current token as cancelled
        /// </summary>
        public void RequestCancellation()
        {
            _cancellationRequested = true;
        }

        /// <summary>
        /// returns true if a cancellation was previously requested through <see cref="RequestCancellation()"/>
        /// </summary>
        public Boolean IsCancellationRequested()
        {
            return _cancellationRequested;
        }
    }

    /// <summary>
    /// adds utility methods to RFCCancellationToken
    /// </summary>
    public static class RFCCancellationTokenExtension
    {
        /// <summary>
        /// handles null gracefully and tells whether cancellation is requested
        /// </summary>
        public static Boolean NullSafeCancellationRequested(this RFCCancellationToken token)
        {
            // A missing token is read as never cancelled, so callers may pass null to mean
            // cancellation is not supported.
            if (token == null)
                return false;

            return token.IsCancellationRequested();
        }
    }
}
