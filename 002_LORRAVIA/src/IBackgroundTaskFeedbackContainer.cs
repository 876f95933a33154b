/*
 * Settable name, progress and information text for a background task, with change notification
 * through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public interface IBackgroundTaskFeedbackContainer : INotifyPropertyChanged
    {
        string BackGroundTaskName
        {
            get;
            set;
        }
        int BackGroundTaskProgress
        {
            get;
            set;
        }
        string BackGroundTaskInformation
        {
            get;
            set;
        }
    }
}
