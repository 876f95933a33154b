/*
 * Runs long work: SetupLongAction sets the title, finiteness and cancel handling before
 * DoLongAction runs a DoWorkEventHandler with an argument and returns an object, while the
 * modeless form reports through OnComplete.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace LORRAVIA
{
    public interface ILongActionHandler
    {
        void SetupLongAction(string action_title, bool is_finite, bool can_cancel, CancelEventHandler on_cancel = null);
        Object DoLongAction(DoWorkEventHandler DoWork, Object arg);
        bool DoLongActionModeless(DoWorkEventHandler DoWork, Object arg, EventHandler<RunWorkerCompletedEventArgs> OnComplete);
        bool ExecOnGUI(Delegate fn);
        void KeepAlive(long refresh_internval = 1000);
        Dispatcher GuiDispatcher { get; set; }
    }
}
