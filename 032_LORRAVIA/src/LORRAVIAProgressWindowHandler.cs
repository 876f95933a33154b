using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LORRAVIA
{
    /// <summary>
    /// Runs long actions on a background worker while a progress window shows their title and
    /// progress, and lets the user cancel them where the action allows it.
    /// </summary>
    public class LORRAVIAProgressWindowHandler : ILongActionHandler
    {
        private string _actionTitle = "";
        private bool _isFinite;
        private bool _canCancel;
        private CancelEventHandler _onCancel;
        private readonly Stopwatch _sinceKeepAlive = Stopwatch.StartNew();

        public LORRAVIAProgressWindowHandler()
        {
            GuiDispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// The dispatcher of the user interface thread.
        /// </summary>
        public Dispatcher GuiDispatcher { get; set; }

        /// <summary>
        /// Sets up the next long action: its title, whether it reports progress, and whether (and
        /// how) it can be cancelled.
        /// </summary>
        public void SetupLongAction(string action_title, bool is_finite = false, bool can_cancel = false, CancelEventHandler on_cancel = null)
        {
            _actionTitle = action_title ?? "";
            _isFinite = is_finite;
            _canCancel = can_cancel;
            _onCancel = on_cancel;
        }

        /// <summary>
        /// Runs the work with arg as its argument and waits for it behind the progress window.
        /// Returns the work's result (the worker's Result when the work set it); null when the work
        /// was cancelled. An exception thrown by the work is thrown again to the caller.
        /// </summary>
        public object DoLongAction(DoWorkEventHandler DoWork, object arg)
        {
            RFCBackgroundWorker worker = CreateWorker(DoWork);
            ProgressWindow window = new ProgressWindow(this, worker);
            object result = null;
            Exception error = null;
            worker.RunWorkerCompleted += (sender, e) =>
            {
                worker.CustomRunWorkerCompleted(e);
                result = worker.Result;
                error = e.Error;
                window.CloseWhenDone();
            };
            window.Loaded += (sender, e) => worker.RunWorkerAsync(arg);
            window.ShowDialog();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        /// <summary>
        /// Runs the works one after the other behind one progress window, each with the argument at
        /// the same position in args; a cancelled action stops before the next work.
        /// </summary>
        public void DoLongActionsBulk(DoWorkEventHandler[] DoWorks, object[] args)
        {
            DoLongAction((sender, e) =>
            {
                var worker = sender as RFCBackgroundWorker;
                for (int i = 0; i < DoWorks.Length; i++)
                {
                    if (worker != null && worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    DoWorks[i](sender, new DoWorkEventArgs(args[i]));
                }
            }, null);
        }

        /// <summary>
        /// Starts the work with arg as its argument behind a progress window and returns at once;
        /// OnComplete is called when it ends. False when the work could not be started.
        /// </summary>
        public bool DoLongActionModeless(DoWorkEventHandler DoWork, object arg, EventHandler<RunWorkerCompletedEventArgs> OnComplete)
        {
            RFCBackgroundWorker worker = CreateWorker(DoWork);
            worker.event_OnComplete = OnComplete;
            ProgressWindow window = new ProgressWindow(this, worker);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                window.CloseWhenDone();
                worker.CustomRunWorkerCompleted(e);
            };
            try
            {
                window.Show();
                worker.RunWorkerAsync(arg);
            }
            catch (Exception)
            {
                window.CloseWhenDone();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs fn (which takes no arguments) on the user interface thread. A fn returning nothing
        /// or true counts as success. An exception thrown by fn is thrown again, as thrown, to the
        /// caller (a long action's work then ends with it).
        /// </summary>
        public bool ExecOnGUI(Delegate fn)
        {
            if (fn == null)
            {
                return false;
            }
            object result = null;
            try
            {
                result = GuiDispatcher.Invoke(new Func<object>(() => fn.DynamicInvoke()));
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return result == null || (result is bool success && success);
        }

        /// <summary>
        /// Called from work running on the user interface thread: lets the window handle its
        /// pending messages at most once every refresh interval (in milliseconds).
        /// </summary>
        public void KeepAlive(long refresh_internval = 1000)
        {
            if (_sinceKeepAlive.ElapsedMilliseconds < refresh_internval || !GuiDispatcher.CheckAccess())
            {
                return;
            }
            GuiDispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            _sinceKeepAlive.Restart();
        }

        private RFCBackgroundWorker CreateWorker(DoWorkEventHandler DoWork)
        {
            var worker = new RFCBackgroundWorker
            {
                LongActionHandler = this,
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = _canCancel,
            };
            worker.DoWork += DoWork;
            return worker;
        }

        /// <summary>
        /// The window shown while a long action runs: its title, a progress bar (moving without
        /// end when the action reports no progress) and a Cancel button when it can be cancelled.
        /// </summary>
        private class ProgressWindow : Window
        {
            private readonly LORRAVIAProgressWindowHandler _handler;
            private readonly RFCBackgroundWorker _worker;
            private readonly ProgressBar _progressBar;
            private readonly TextBlock _message;
            private bool _done;

            public ProgressWindow(LORRAVIAProgressWindowHandler handler, RFCBackgroundWorker worker)
            {
                _handler = handler;
                _worker = worker;

                Title = handler._actionTitle;
                Width = 400;
                SizeToContent = SizeToContent.Height;
                ResizeMode = ResizeMode.NoResize;
                ShowInTaskbar = false;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Window owner = Application.Current?.MainWindow;
                if (owner != null && owner.IsLoaded)
                {
                    Owner = owner;
                }

                var panel = new StackPanel { Margin = new Thickness(10) };
                _message = new TextBlock { Text = handler._actionTitle, Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };
                _progressBar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100, IsIndeterminate = !handler._isFinite };
                panel.Children.Add(_message);
                panel.Children.Add(_progressBar);
                if (handler._canCancel)
                {
                    var cancel = new Button { Content = "Cancel", Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
                    cancel.Click += (sender, e) => RequestCancel();
                    panel.Children.Add(cancel);
                }
                Content = panel;

                worker.ProgressChanged += (sender, e) =>
                {
                    if (handler._isFinite)
                    {
                        _progressBar.Value = e.ProgressPercentage;
                    }
                    if (e.UserState is string stage && !string.IsNullOrEmpty(stage))
                    {
                        _message.Text = stage;
                    }
                };
                Closing += (sender, e) =>
                {
                    // Closing the window cancels the action where that is allowed; the window
                    // itself stays until the work has ended.
                    if (!_done)
                    {
                        e.Cancel = true;
                        RequestCancel();
                    }
                };
            }

            public void CloseWhenDone()
            {
                _done = true;
                Close();
            }

            private void RequestCancel()
            {
                if (!_handler._canCancel || _worker.CancellationPending)
                {
                    return;
                }
                var args = new CancelEventArgs();
                _handler._onCancel?.Invoke(_handler, args);
                if (!args.Cancel)
                {
                    _worker.CancelAsync();
                    _message.Text = "Cancelling...";
                }
            }
        }
    }
}
