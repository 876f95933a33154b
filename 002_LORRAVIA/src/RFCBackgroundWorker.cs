using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    public class RFCBackgroundWorker : BackgroundWorker
    {
        public object Result;             // A result which we will return

        /// <summary>
        /// Provided to allow other methods access to the timing information from the event we started, 
        /// since it may provide a time for the next event/stage in a list, 
        /// such as "generating materials" followed by "computing convex hulls"
        /// </summary>
        public Benchmark EventTimer { get; private set; } = new Benchmark();

        public EventHandler<RunWorkerCompletedEventArgs> event_OnComplete;

        public RFCBackgroundWorker() : base()
        {
            this.LongActionHandler = null;
            this.Result = null;
            this.event_OnComplete = null;
        }

        /// <summary>
        /// e.Result is read only after the cancel and error checks, because reading it otherwise
        /// throws. A Result already set by the work is kept.
        /// </summary>
        public void CustomRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            //update the property if it is set
            if (!e.Cancelled && e.Error == null && Result == null && e.Result != null)
                this.Result = e.Result;
            // Listeners are called in every case, including cancellation and error.
            event_OnComplete?.Invoke(this, e);
        }

        public ILongActionHandler LongActionHandler { get; set; }
        public int LastProgress { get; private set; }

        /// <summary>
        /// These hide BackgroundWorker.ReportProgress rather than override it, so calls through a
        /// BackgroundWorker reference skip the clamping and stage timing below.
        /// </summary>
        public void ReportProgress(int percentProgress)
        {
            ReportProgress(percentProgress, null);
        }

        public void ReportProgress(int percentProgress, object userState)
        {
            // Values outside 0-100 repeat the last reported value: 150 after 40 reports 40, and
            // before any report it is 0.
            int _progress = percentProgress < 0 || percentProgress > 100 ? -1 : percentProgress;
            if (_progress == -1)
                _progress = LastProgress;  // use the old value

            if (userState == null)
                base.ReportProgress(_progress);
            else
                base.ReportProgress(_progress, userState);

            LastProgress = _progress;

            //Record the time interval between these events. If we give the event a name, pass it as a string:
            //   ReportProgress( 57, "Generating Materials"),
            //   ReportProgress(100, "Computing Convex Hulls"),
            string event_name = userState as string;
            // A string userState closes the running timed stage and starts a new one; other states
            // leave the timer alone.
            if (!String.IsNullOrEmpty(event_name))
                EventTimer.Start(event_name);
        }

        public static bool RunOnGUIIfPossible(Delegate d, RFCBackgroundWorker bw)
        {
            if (d == null)
                return false;

            if (bw?.LongActionHandler == null)
            {
                // Without a handler the delegate runs on the calling thread with no arguments, so
                // it must take none.
                object result = d.Method.Invoke(d.Target, null);
                // Void delegates and those returning true count as success; any other return value
                // is failure.
                return result == null || ((result is bool && (bool)result));
            }
            else
                return bw.LongActionHandler.ExecOnGUI(d);
        }
    }
}
