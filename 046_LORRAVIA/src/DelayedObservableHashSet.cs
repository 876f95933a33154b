using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace LORRAVIA
{
    /// <summary>
    /// A hash set whose change notifications are queued and dispatched by a DispatcherTimer on the
    /// thread that created it, like DelayedObservableCollection. Add and Remove report whether the
    /// set changed; once the queued notifications went out, CollectionFinalized is raised.
    /// ForceNotification sends the queued notifications at once.
    /// </summary>
    public class DelayedObservableHashSet<T> : HashSet<T>, INotifyCollectionChanged, IFinalizableCollection
    {
        /// <summary>
        /// Interval in seconds passed to TimeSpan.FromSeconds (10 ms).
        /// </summary>
        public const double defaultDelayTime = 0.01; // sec

        private readonly DispatcherTimer _timer;
        private readonly Queue<NotifyCollectionChangedEventArgs> _delayedChanges = new Queue<NotifyCollectionChangedEventArgs>();

        public DelayedObservableHashSet() : this(defaultDelayTime) { }

        public DelayedObservableHashSet(double delayTimeInSeconds)
        {
            _timer = new DispatcherTimer();
            _timer.Tick += NotifyOfCollectionChanged;
            _timer.Interval = TimeSpan.FromSeconds(delayTimeInSeconds);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event NotifyCollectionFinalized CollectionFinalized;

        /// <summary>
        /// Adds the item; false, and nothing queued, when it is already in the set.
        /// </summary>
        public new bool Add(T item)
        {
            if (!base.Add(item))
            {
                return false;
            }
            PushChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            return true;
        }

        /// <summary>
        /// Removes the item; false, and nothing queued, when it is not in the set.
        /// </summary>
        public new bool Remove(T item)
        {
            if (!base.Remove(item))
            {
                return false;
            }
            PushChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            return true;
        }

        /// <summary>
        /// Adds the items; one notification covers those that were not in the set yet.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            var added = items.Where(item => base.Add(item)).ToList();
            if (added.Count > 0)
            {
                PushChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
            }
        }

        /// <summary>
        /// Removes the items; one notification covers those that were in the set.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            var removed = items.Where(item => base.Remove(item)).ToList();
            if (removed.Count > 0)
            {
                PushChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
            }
        }

        /// <summary>
        /// Sends the queued notifications now instead of on the next tick.
        /// </summary>
        public void ForceNotification()
        {
            NotifyOfCollectionChanged(null, null);
        }

        /// <summary>
        /// Queues the change and restarts the timer, so a burst of changes goes out together.
        /// </summary>
        protected void PushChange(NotifyCollectionChangedEventArgs args)
        {
            _delayedChanges.Enqueue(args);
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// A single queued change is sent as it is; several (or a reset among them) are sent as one
        /// reset. Nothing is raised when nothing was queued.
        /// </summary>
        protected void NotifyOfCollectionChanged(object sender, EventArgs e)
        {
            _timer.Stop();
            if (_delayedChanges.Count == 0)
            {
                return;
            }

            if (_delayedChanges.Count == 1)
            {
                CollectionChanged?.Invoke(this, _delayedChanges.Peek());
            }
            else
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            _delayedChanges.Clear();

            CollectionFinalized?.Invoke(this);
        }
    }
}
