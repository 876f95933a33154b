/*
 * Small contracts for reporting background work. They cover an operation string that is either
 * settable or read-only, a worker slot, and a name, progress and information set that raises
 * INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public interface IActiveOperationContainer
    {
        string ActiveOperation { get; set; }
    }

    public interface IActiveOperationStringProvider
    {
        string ActiveOperation { get; }
    }

    public interface IAsyncAction
    {
        RFCBackgroundWorker Worker { get; set; }
    }

    public interface IBackgroundTaskFeedbackContainer : INotifyPropertyChanged
    {
        string BackGroundTaskName { get; set; }
        int BackGroundTaskProgress { get; set; }
        string BackGroundTaskInformation { get; set; }
    }
}
