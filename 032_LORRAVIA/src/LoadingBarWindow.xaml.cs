using devDept.Graphics;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for LoadingBarWindow.xaml
    /// </summary>
    public partial class LoadingBarWindow : Window
    {
        public string Message { get; set; }
        public int Progress { get; set; }
        public BackgroundWorker worker;

        /// <summary>
        /// The worker reports progress but has no DoWork handler here; callers must attach one
        /// before calling startWork.
        /// </summary>
        public LoadingBarWindow(string _message)
        {
            this.Progress = 0;
            this.Message = _message;
            this.worker = new BackgroundWorker();
            this.worker.WorkerReportsProgress = true;
            this.worker.ProgressChanged += worker_ProgressChanged;
            this.InitializeComponent();
        }

        /// <summary>
        /// Starts loading bar window
        /// </summary>
        public void startWork()
        {
            this.Show();
            // ProgressPercentage is used as a command code and not as a percentage: 1 sets the
            // maximum from UserState (a double), 2 adds one step, 3 adds UserState, 4 sets the
            // value.
            worker.ReportProgress(1, 100.0); //max value of progress
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Updates progress value depending on parsed status code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 1)
            {
                // UserState must be a boxed double; an int throws an InvalidCastException when it
                // is unboxed.
                ProgressBar.Maximum = (double)e.UserState;
            }
            else if (e.ProgressPercentage == 2)//used to update progresss
            {
                ProgressBar.Value+=1;
            }
            else if (e.ProgressPercentage == 3)//used to update progress based on userState
            {
                ProgressBar.Value+=(double)e.UserState;
            }
            else if (e.ProgressPercentage == 4)
            {
                ProgressBar.Value=(double)e.UserState;
            }
        }

        /// <summary>
        /// Closes window when progress bar finished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Closes only on an exact match, so steps that skip past the maximum are clamped by
            // the ProgressBar to Maximum and then match; fractional steps may fall short and never
            // close.
            if (ProgressBar.Value == ProgressBar.Maximum)
            {
                this.Close();
            }
        }
    }
}
