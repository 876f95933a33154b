using System.Collections.Generic;
using Milarex.Libraries.BindingSupport;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Provides information about a single application user session.
    /// </summary>
    public abstract class MilarexAccountWorkbenchSessionBase : AutoNotifyPropertyChangeDependencyBase,
        IMilarexAccountWorkbenchSession
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="processId">The process to bind this object to.</param>
        protected MilarexAccountWorkbenchSessionBase(int processId)
        {
            ProcessId = processId;
        }

        /// <summary>
        /// Gets the process id that this session represents.
        /// </summary>
        public int ProcessId { get; }

        /// <summary>
        /// A set, so adding an instance already present changes nothing. The concurrent type lets
        /// adds and removes from other threads run without a separate lock.
        /// </summary>
        private readonly ConcurrentHashSet<IMilarexAccountWorkbenchRemoteApplicationInstance> _runningApplications
            = new ConcurrentHashSet<IMilarexAccountWorkbenchRemoteApplicationInstance>();

        private IMilarexAccountWorkbenchRemoteApplicationInstance _activeApplication;
        /// <summary>
        /// <para>Gets or sets the active application for this application instance.</para>
        /// Setting the value to null represents the local instance being the active application.
        /// </summary>
        /// <remarks>
        /// This property is notified as changed when this value changes.
        /// </remarks>
        [AutoNotifyPropertyChange]
        public IMilarexAccountWorkbenchRemoteApplicationInstance ActiveApplication
        {
            get { return _activeApplication; }
            set
            {
                // Equal values return early, so assigning the same instance raises no change
                // notification. Null is a valid value and means the local instance is active.
                if (_activeApplication == value)
                    return;
                _activeApplication = value;
                NotifyPropertyChanged(nameof(ActiveApplication));
            }
        }

        /// <summary>
        /// Gets the collection of running remote applications for this session.
        /// </summary>
        /// <remarks>
        /// This property is notified as changed when this value changes.
        /// </remarks>
        public IReadOnlyList<IMilarexAccountWorkbenchRemoteApplicationInstance> RunningApplications
            => _runningApplications.ToList();

        /// <summary>
        /// Sets the collection of running remote applications for this session.
        /// </summary>
        /// <param name="applications">Replaces the collection of running remote applications for this session.
        /// </param>
        public void SetRunningApplications(IReadOnlyList<IMilarexAccountWorkbenchRemoteApplicationInstance> applications)
        {
            // Clear and refill are separate steps, so a reader on another thread may briefly see
            // an empty or partial list. Duplicates in the input are dropped by TryAdd. A null list
            // throws.
            _runningApplications.Clear();
            foreach(var application in applications) { _runningApplications.TryAdd(application); }
            // One notification is raised for the whole replacement, not one for each item.
            NotifyPropertyChanged(nameof(RunningApplications));
        }

        /// <summary>
        /// Adds a <see cref="IMilarexAccountWorkbenchRemoteApplicationInstance"/> instance to the collection of 
        /// running remote applications.
        /// </summary>
        /// <param name="application">The <see cref="IMilarexAccountWorkbenchRemoteApplicationInstance"/> to add to the
        /// collection of running remote applications.
        /// </param>
        protected void AddRunningApplication(IMilarexAccountWorkbenchRemoteApplicationInstance application)
        {
            // Notification is raised even when TryAdd finds the instance already present and
            // nothing changes.
            _runningApplications.TryAdd(application);
            NotifyPropertyChanged(nameof(RunningApplications));
        }

        /// <summary>
        /// Removes a <see cref="IMilarexAccountWorkbenchRemoteApplicationInstance"/> instance from the collection of 
        /// running remote applications.
        /// </summary>
        /// <param name="application">The <see cref="IMilarexAccountWorkbenchRemoteApplicationInstance"/> to remove from
        /// the collection of running remote applications.
        /// </param>
        protected void RemoveRunningApplication(IMilarexAccountWorkbenchRemoteApplicationInstance application)
        {
            // Notification is raised even when the instance was not in the set.
            _runningApplications.TryRemove(application);
            NotifyPropertyChanged(nameof(RunningApplications));
        }
    }
}
