using System.Windows.Threading;
using System;
using System.ComponentModel;

namespace LORRAVIA
{
    public interface ILongActionHandler{
        /// <summary>
        /// on_cancel defaults to null, so a cancellable action can be set up without a cancel
        /// handler. Left out, is_finite and can_cancel are false: an action without progress
        /// steps that cannot be cancelled.
        /// </summary>
        void SetupLongAction(String action_title, bool is_finite = false, bool can_cancel = false, CancelEventHandler on_cancel = null);        
        /// <summary>
        /// Returns the work's result as an object; the modeless form returns bool and reports
        /// through OnComplete.
        /// </summary>
        object DoLongAction(DoWorkEventHandler DoWork, object arg = null);
        /// <summary>
        /// Runs the works one after the other as a single long action, each with the argument at
        /// the same position in args.
        /// </summary>
        void DoLongActionsBulk(DoWorkEventHandler[] DoWorks, object[] args);
        bool DoLongActionModeless(DoWorkEventHandler DoWork, object arg, EventHandler<RunWorkerCompletedEventArgs> OnComplete);
        bool ExecOnGUI(System.Delegate fn);
        Dispatcher GuiDispatcher {get;set;}
        void KeepAlive(long refresh_internval = 1000);
    }
}
