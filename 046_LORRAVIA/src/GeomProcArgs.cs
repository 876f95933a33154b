using CM2Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CM2Util;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Arguments for geometry processing functions
    /// </summary>
    public class GeomProcArgs : VolumeSkin.PartitionSettings, INotifyPropertyChanged
    {
        #region DATA MEMBERS

        /// <summary>
        /// event handler for a progress changed event in a cm2 base class
        /// </summary>
        protected readonly List<NativeProgressUpdateDelegate> _eventHDLs;

        /// <summary>
        /// the tolerance to use when simplifying sections of geometry into triple points
        /// </summary>
        protected double volumeCollapseTolerance = 1.0f;

        #endregion
        #region METHODS
        /// <summary>
        /// removes the progress update handler from the intersector/remesher/tetra mesher
        /// </summary>
        public void unsub_all_event_hdls()
        {
            // This only unsubscribes the handlers; the list keeps them until
            // AddRemoveProgressUpdateHandler clears it.
            unSubAllEventHDLs();
        }

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="q"></param>
        /// <param name="iset"></param>
        /// <param name="rset"></param>
        /// <param name="tset"></param>
        public GeomProcArgs(VolumeSkin.PartitionSettings.Quality q = VolumeSkin.PartitionSettings.Quality.Custom, IntersectSettings iset = null,
            RemeshSettings rset = null, TetraSettings tset = null, bool enable_interrupt = false)
            : base(q, iset, rset, tset, enable_interrupt)
        {
            _eventHDLs = new List<NativeProgressUpdateDelegate>();
        }

        /// <summary>
        /// adds or removes the progress handler for the intersect/remesh/tetra mesher to the background worker and progress update text definition
        /// </summary>
        /// <param name="bw">the background worker that is the subscriber to progress change event notifications</param>
        /// <param name="txt">the progress update text for change event notifications</param>
        public void AddRemoveProgressUpdateHandler(RFCBackgroundWorker bw, string txt = null)
        {
            // Remove event handler if one exists
            unSubAllEventHDLs();
            // The old handlers must be unsubscribed before the list is cleared, otherwise the
            // meshers would keep references that could no longer be removed.
            _eventHDLs?.Clear();

            if (bw == null)
                return;
            // Add a new event handler
            NativeProgressUpdateDelegate hdl = progress => bw.ReportProgress((int)(progress * 100.0), txt);
            _eventHDLs?.Add(hdl);
            subProgressEvent(hdl);
        }

        /// <summary>
        /// unsubscribe the progress update handler from the common volume skin operator classes
        /// </summary>
        protected virtual void unSubAllEventHDLs()
        {
            // Handlers are detached from whichever meshers exist now; if ISet, RSet or TSet has
            // been replaced since subscribing, the old mesher keeps the handler.
            foreach (var hdl in _eventHDLs.WhereInstanced())
            {
                // Unsubscribe from the single set requested
                unSubProgressEvent(ISet?.Intersector, hdl);
                unSubProgressEvent(RSet?.Remesher, hdl);
                unSubProgressEvent(TSet?.TetraMesher, hdl);
            }
        }
        /// <summary>
        /// wrapper around the native common volume skin operator class to prevent external uninstanced usage
        /// </summary>
        /// <param name="obj">the common volume skin operator instance to modify</param>
        /// <param name="e">the progress update handler to remove</param>
        protected static void unSubProgressEvent(CM2BaseCLI obj, NativeProgressUpdateDelegate e)
        {
            if (obj != null && e != null)
                obj.ProgressChanged -= e;
        }

        /// <summary>
        /// subscribe the progress update handler from the common volume skin operator classes
        /// </summary>
        /// <param name="e">the progress update handler to subscribe</param>
        protected virtual void subProgressEvent(NativeProgressUpdateDelegate e)
        {
            subProgressEvent(ISet?.Intersector, e);
            subProgressEvent(RSet?.Remesher, e);
            subProgressEvent(TSet?.TetraMesher, e);
        }

        /// <summary>
        /// wrapper around the native common volume skin operator class to prevent external uninstanced usage
        /// </summary>
        /// <param name="obj">the common volume skin operator instance to modify</param>
        /// <param name="e">the progress update handler to add</param>
        protected static void subProgressEvent(CM2BaseCLI obj, NativeProgressUpdateDelegate e)
        {
            if (obj != null && e != null)
                obj.ProgressChanged += e;
        }
        /// <summary>
        /// generate a handler that terminates the intersector/remesher/tetra mesher in response to a cancellation request
        /// </summary>
        /// <returns></returns>
        public CancelEventHandler CancelHandler()
        {
            // The returned handler ignores its sender and arguments and stops every mesher that
            // exists when it is invoked.
            return (sender, args) => { stopMeshers(); };
        }
        /// <summary>
        /// terminates the intersector/remesher/tetra mesher
        /// </summary>
        protected virtual void stopMeshers()
        {
            ISet?.Intersector?.Stop();
            RSet?.Remesher?.Stop();
            TSet?.TetraMesher?.Stop();
        }

        /// <summary>
        /// generate a wrapper around a background worker to prevent external background worker specific behaviour
        /// </summary>
        /// <param name="bw">the background worker to of interface</param>
        /// <returns></returns>
        public static Misc.UpdateProgressCallBack ProgressUpdateCallBack(RFCBackgroundWorker bw)
        {
            if (bw == null)
                return null;
            // The callback returns true when cancellation is pending, which lets the callee stop
            // its own work.
            return (int progress, string text) => { bw.ReportProgress(progress, text); return bw.CancellationPending; };
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// the tolerance to use when simplifying sections of geometry into triple point
        /// </summary>
        public double VolumeCollapseTolerance
        {
            get { return volumeCollapseTolerance; }
            // The event is raised only when the value actually changes.
            set { if (volumeCollapseTolerance != value) { volumeCollapseTolerance = value; NotifyPropertyChanged("VolumeCollapseTolerance"); } }
        }

        // Declare NotifyPropertyChanged without sender
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
