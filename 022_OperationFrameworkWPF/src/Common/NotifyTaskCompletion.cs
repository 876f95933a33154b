using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace OperationFrameworkWPF.Common
{
    /// <summary>
    /// Wraps a Task and exposes its status and exception information for WPF data binding, raising property change notifications as the Task's state changes.
    /// </summary>
    public class NotifyTaskCompletion : INotifyPropertyChanged
    {
        /// <summary>
        /// Static instance representing a completed Task with result 0.
        /// </summary>
        public static readonly NotifyTaskCompletion TaskLessNotifyTaskCompletion = new NotifyTaskCompletion(Task.FromResult(0));

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyTaskCompletion"/> class, and begins watching the task for completion.
        /// </summary>
        /// <param name="task">The Task to monitor.</param>
        public NotifyTaskCompletion(Task task)
        {
            this.Task = task;
            // An already finished task raises no changes; bindings read the final state directly.
            if (!task.IsCompleted)
            {
                // Discarded on purpose; WatchTaskAsync catches exceptions from the task, so
                // awaiting the watch is not needed.
                var _ = this.WatchTaskAsync(task);
            }
        }

        /// <summary>
        /// Watches the Task and raises property changed events as its status changes.
        /// </summary>
        /// <param name="task">The Task to watch.</param>
        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                // Swallowed here so the watcher never faults; the outcome is read from the task's
                // own state.
                await task;
            }
            catch
            {
                // Exception is handled below, using Task.IsFaulted.
            }
            // Copied once so a handler removed during the notifications below cannot cause a null
            // call.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged == null)
            {
                // Nobody is listening yet, so there is no one to notify.
                return;
            }

            propertyChanged(this, new PropertyChangedEventArgs("Status"));
            propertyChanged(this, new PropertyChangedEventArgs("IsRunning"));
            propertyChanged(this, new PropertyChangedEventArgs("IsNotRunning"));
            propertyChanged(this, new PropertyChangedEventArgs("IsCompleted"));
            propertyChanged(this, new PropertyChangedEventArgs("IsNotCompleted"));
            // Cancellation is checked first, so the failure properties are raised only for a
            // faulted task.
            if (task.IsCanceled)
            {
                propertyChanged(this, new PropertyChangedEventArgs("IsCanceled"));
            }
            else if (task.IsFaulted)
            {
                propertyChanged(this, new PropertyChangedEventArgs("IsFaulted"));
                propertyChanged(this, new PropertyChangedEventArgs("Exception"));
                propertyChanged(this, new PropertyChangedEventArgs("InnerException"));
                propertyChanged(this, new PropertyChangedEventArgs("ErrorMessage"));
            }
            else
            {
                // Virtual so the typed subclass can also announce Result.
                this.RaiseSuccesfullyCompletedPropertyChanges(propertyChanged);
            }
        }

        /// <summary>
        /// Raises property changed events for successful completion. Can be overridden in derived classes.
        /// </summary>
        /// <param name="propertyChanged">The property changed event handler.</param>
        protected virtual void RaiseSuccesfullyCompletedPropertyChanges(PropertyChangedEventHandler propertyChanged)
        {
            propertyChanged(this, new PropertyChangedEventArgs("IsSuccessfullyCompleted"));
        }

        /// <summary>
        /// Gets the underlying Task.
        /// </summary>
        public Task Task { get; private set; }

        /// <summary>
        /// Gets the Task's status.
        /// </summary>
        public TaskStatus Status => this.Task.Status;

        /// <summary>
        /// Gets a value indicating whether the Task has not yet finished.
        /// </summary>
        public bool IsRunning => this.Task.Status == TaskStatus.Created
            || this.Task.Status == TaskStatus.WaitingForActivation
            || this.Task.Status == TaskStatus.WaitingToRun
            || this.Task.Status == TaskStatus.Running
            || this.Task.Status == TaskStatus.WaitingForChildrenToComplete;

        /// <summary>
        /// Gets a value indicating whether the Task is not running.
        /// </summary>
        public bool IsNotRunning => !this.IsRunning;

        /// <summary>
        /// Gets a value indicating whether the Task has completed.
        /// </summary>
        public bool IsCompleted => this.Task.IsCompleted;

        /// <summary>
        /// Gets a value indicating whether the Task has not completed.
        /// </summary>
        public bool IsNotCompleted => !this.Task.IsCompleted;

        /// <summary>
        /// Gets a value indicating whether the Task completed successfully.
        /// </summary>
        public bool IsSuccessfullyCompleted => this.Task.Status == TaskStatus.RanToCompletion;

        /// <summary>
        /// Gets a value indicating whether the Task was canceled.
        /// </summary>
        public bool IsCanceled => this.Task.IsCanceled;

        /// <summary>
        /// Gets a value indicating whether the Task faulted.
        /// </summary>
        public bool IsFaulted => this.Task.IsFaulted;

        /// <summary>
        /// Gets the AggregateException associated with this Task.
        /// </summary>
        public AggregateException Exception => this.Task.Exception;

        /// <summary>
        /// Gets the inner exception, if any, associated with this Task.
        /// </summary>
        public Exception InnerException => this.Exception?.InnerException;

        /// <summary>
        /// Gets the error message of the inner exception, if any.
        /// </summary>
        public string ErrorMessage => this.InnerException?.Message;

        /// <summary>
        /// Event raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Wraps a Task{TResult} and exposes its result in addition to status and exception information.
    /// </summary>
    /// <typeparam name="TResult">The result type of the Task.</typeparam>
    public class NotifyTaskCompletion<TResult> : NotifyTaskCompletion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyTaskCompletion{TResult}"/> class, and begins watching the task for completion.
        /// </summary>
        /// <param name="task">The Task{TResult} to monitor.</param>
        public NotifyTaskCompletion(Task<TResult> task) : base(task)
        {
        }

        /// <summary>
        /// Gets the underlying typed Task.
        /// </summary>
        public new Task<TResult> Task => (Task<TResult>)base.Task;

        /// <summary>
        /// Gets the result of the Task if available, otherwise returns the default value for TResult.
        /// </summary>
        public TResult Result => this.Task.Status != TaskStatus.RanToCompletion ? default(TResult) : this.Task.Result;

        /// <summary>
        /// Raises property changed events for successful completion, including the result.
        /// </summary>
        /// <param name="propertyChanged">The property changed event handler.</param>
        protected override void RaiseSuccesfullyCompletedPropertyChanges(PropertyChangedEventHandler propertyChanged)
        {
            base.RaiseSuccesfullyCompletedPropertyChanges(propertyChanged);
            propertyChanged(this, new PropertyChangedEventArgs("Result"));
        }
    }
}
