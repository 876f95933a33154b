/*
 * Holds a task label and a 0–100 percent for a progress display, and raises a change notification
 * only when either value actually changes. Its three handlers are fed by background work.
 * ProgressChanged copies the Eyeshot environment's progress-bar text and clamps the percent.
 * WorkCancelled and WorkCompleted set final values and then raise a CloseProgressBar notification
 * for listeners.
 */
using System;
using LORRAVIA;
using System.ComponentModel;
using System.Windows.Threading;
using devDept.Eyeshot;

namespace DFN3D
{
    // subclassing windows progress control place holder to
    // the Decoupled MVC Pattern
    public class ProgressNotificationViewModel : PropertyChangedRaiser
    {
        private int _progressValue = default;
        private string _taskName = "";
        public ProgressNotificationViewModel(string task_name)
        {
            TaskName = task_name;
            ProgressValue = 0;
        }

        public string TaskName
        {
            get
            {
                return _taskName;
            }

            set
            {
                if (_taskName == value)
                {
                    return;
                }

                _taskName = value;
                this.RaisePropertyChanged("TaskName");
            }
        }

        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }

            set
            {
                if (_progressValue == value)
                {
                    return;
                }

                _progressValue = value;
                this.RaisePropertyChanged("ProgressValue");
            }
        }



        public void ProgressChanged(object sender, devDept.Eyeshot.ProgressChangedEventArgs e)
        {
            var s = sender as devDept.Eyeshot.Environment; // eyeshot event
            // Null when the sender is not an Eyeshot Environment or has no progress bar, and
            // TaskName then becomes null.
            var prg_txt = s?.ProgressBar?.Text;

            TaskName = prg_txt;
            // Clamps into 0..100, so 120 becomes 100 and -5 becomes 0.
            ProgressValue = Math.Max(Math.Min(100, e.Progress), 0);
        }

        public void WorkCancelled(object sender, EventArgs eventArgs)
        {
            TaskName = "Cancelled";
            ProgressValue = 0;

            // CloseProgressBar is not a property of this class. It is raised after the final
            // TaskName and ProgressValue notifications, so listeners receive those values first.
            RaisePropertyChanged("CloseProgressBar");
        }

        public void WorkCompleted(object sender, WorkCompletedEventArgs e)
        {
            TaskName = "Completed";
            ProgressValue = 100;

            RaisePropertyChanged("CloseProgressBar");
        }
    }
}
