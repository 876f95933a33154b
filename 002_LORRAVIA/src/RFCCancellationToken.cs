/*
 * A one-way cancellation flag: once RequestCancellation is called it stays set, and the extension
 * lets callers pass a null token, which counts as never cancelled.
 */
namespace LORRAVIA
{
    public class RFCCancellationToken { 
        private bool _cancellationRequested;

        public void RequestCancellation()
        {
            _cancellationRequested = true;
        }
        public bool IsCancellationRequested()
        {
            return _cancellationRequested;
        }
    }

    public static class RFCCancellationTokenExtension
    {
        public static bool NullSafeCancellationRequested(this RFCCancellationToken token)
        {
            if (token == null) return false;
            return token.IsCancellationRequested();
        }
    }
}
