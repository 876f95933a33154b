using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// A modal progress window that runs a queue of background workers one after another, each
    /// with <see cref="action_args"/> as its argument, and shows how many are done out of
    /// <see cref="total_count"/>. It closes itself when the queue is empty.
    /// </summary>
    public class RFCProgressWindow : Window
    {
        private readonly Queue<RFCBackgroundWorker> _workers = new Queue<RFCBackgroundWorker>();
        private readonly ProgressBar _progressBar;
        private readonly TextBlock _message;
        private readonly string _title;
        private readonly bool _closeWhenDone;
        private RFCBackgroundWorker _current;
        private int _done;
        private bool _cancelled;
        private bool _finished;

        /// <summary>
        /// The number of workers the window counts to.
        /// </summary>
        public int total_count { get; set; }

        /// <summary>
        /// The argument each worker is run with.
        /// </summary>
        public AsyncActionArg action_args { get; set; }

        /// <summary>
        /// The handler the workers report through.
        /// </summary>
        public ILongActionHandler LongActionHandler { get; }

        private RFCProgressWindow(Window parent, ILongActionHandler handler, string title, bool isIndeterminate, bool canCancel, bool closeWhenDone)
        {
            LongActionHandler = handler;
            _title = title;
            _closeWhenDone = closeWhenDone;

            Title = title;
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (parent != null && parent.IsLoaded)
            {
                Owner = parent;
            }

            var panel = new StackPanel { Margin = new Thickness(10) };
            _message = new TextBlock { Text = title, Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };
            // An indeterminate bar moves without end; otherwise it fills as workers finish.
            _progressBar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100, IsIndeterminate = isIndeterminate };
            panel.Children.Add(_message);
            panel.Children.Add(_progressBar);
            if (canCancel)
            {
                var cancel = new Button { Content = "Cancel", Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
                cancel.Click += (sender, e) => Cancel();
                panel.Children.Add(cancel);
            }
            Content = panel;

            Loaded += (sender, e) => RunNext();
            Closing += (sender, e) =>
            {
                // Closing while workers run cancels them; the window stays until the current one
                // has ended.
                if (!_finished)
                {
                    e.Cancel = true;
                    Cancel();
                }
            };
        }

        /// <summary>
        /// A new progress window over the parent window.
        /// </summary>
        public static RFCProgressWindow create_new(Window parent, ILongActionHandler handler, string title, bool isIndeterminate, bool canCancel, bool closeWhenDone)
        {
            return new RFCProgressWindow(parent, handler, title, isIndeterminate, canCancel, closeWhenDone);
        }

        /// <summary>
        /// Queues a worker; queued workers run in order once the window is shown.
        /// </summary>
        public void AddToWorkerQueue(RFCBackgroundWorker worker)
        {
            if (worker == null)
                return;
            worker.LongActionHandler = worker.LongActionHandler ?? LongActionHandler;
            worker.RunWorkerCompleted += OnWorkerCompleted;
            _workers.Enqueue(worker);
        }

        private void RunNext()
        {
            UpdateProgress();
            if (_cancelled || _workers.Count == 0)
            {
                _finished = true;
                if (_closeWhenDone || _cancelled)
                    Close();
                return;
            }
            _current = _workers.Dequeue();
            _current.RunWorkerAsync(action_args);
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as RFCBackgroundWorker)?.CustomRunWorkerCompleted(e);
            _done++;
            _current = null;
            RunNext();
        }

        private void Cancel()
        {
            _cancelled = true;
            if (_current != null && _current.WorkerSupportsCancellation)
                _current.CancelAsync();
            else if (_current == null)
                RunNext();
        }

        private void UpdateProgress()
        {
            int total = Math.Max(total_count, _done + _workers.Count);
            _message.Text = total > 0 ? string.Format("{0} ({1} of {2})", _title, _done, total) : _title;
            if (!_progressBar.IsIndeterminate && total > 0)
                _progressBar.Value = 100.0 * _done / total;
        }
    }
}
