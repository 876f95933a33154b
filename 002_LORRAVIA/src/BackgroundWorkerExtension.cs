/*
 * Extension methods that accept a null BackgroundWorker. Progress is sent only when a worker
 * exists, and a null worker always reads as not cancelled.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public static class BackgroundWorkerExtension
    {
        public static bool IsCancelled(this BackgroundWorker bw)
        { return (bw != null) && (bw.CancellationPending); }
        public static bool CheckCancellationAndUpdateProgress(this BackgroundWorker bw, int percentProgress)
        {
            // Because bw is typed as BackgroundWorker, this calls the base ReportProgress rather
            // than any method that hides it in a subclass.
            bw?.ReportProgress(percentProgress);
            return IsCancelled(bw);
        }
        public static bool CheckCancellationAndUpdateProgress(this BackgroundWorker bw, int percentProgress, object userState)
        {
            bw?.ReportProgress(percentProgress, userState);
            return IsCancelled(bw);
        }
    }
}
