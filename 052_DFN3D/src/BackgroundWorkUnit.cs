using System;
using devDept.Eyeshot;

namespace DFN3D
{
    /// <summary>
    /// A piece of DFN regeneration handed to the 3D view to run as the viewport's work: the work
    /// itself, then the completion or cancellation callback, and the task name the progress window
    /// shows.
    /// </summary>
    public class BackgroundWorkUnit : WorkUnit
    {
        private readonly Action<BackgroundWorkUnit> _work;
        private readonly Action _completed;
        private readonly Action _cancelled;

        public BackgroundWorkUnit(Action<BackgroundWorkUnit> work, Action completed, Action cancelled, string taskName)
        {
            _work = work;
            _completed = completed;
            _cancelled = cancelled;
            TaskName = taskName;
        }

        /// <summary>
        /// What the progress window says is being done.
        /// </summary>
        public string TaskName { get; }

        /// <summary>
        /// Runs the work, then tells whether it ran to its end or was cancelled.
        /// </summary>
        public override void DoWork()
        {
            _work?.Invoke(this);

            if (Cancelled)
                _cancelled?.Invoke();
            else
                _completed?.Invoke();
        }
    }
}
