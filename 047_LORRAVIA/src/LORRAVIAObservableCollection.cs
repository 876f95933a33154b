using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using LORRAVIA;

namespace RFCCollections
{
    /// <summary>
    /// ObservableCollection that also gathers its changes into one condensed notification: items
    /// added and removed since the last notification are raised together in
    /// CollectionChangedCondensed once the delay has passed without further changes, or at once
    /// through ForceNotification. An item added and removed again within one batch is not
    /// reported. CollectionFinalized follows each condensed notification.
    /// </summary>
    public class LORRAVIAObservableCollection<T> : ObservableCollection<T>, IFinalizableCollection
    {
        /// <summary>
        /// Delay in seconds used when none is given: 0.01 gives 10 ms.
        /// </summary>
        public const double defaultDelayTime = 0.01;

        private readonly DispatcherTimer _timer;
        private readonly List<T> _pendingAdded = new List<T>();
        private readonly List<T> _pendingRemoved = new List<T>();

        public event NotifyCondensedCollectionChangedEventHandler CollectionChangedCondensed;
        public event NotifyCollectionFinalized CollectionFinalized;

        public LORRAVIAObservableCollection() : this(defaultDelayTime) { }

        /// <summary>
        /// The timer runs on the creating thread's Dispatcher, so delayed notifications are
        /// raised on that thread.
        /// </summary>
        public LORRAVIAObservableCollection(double delayTimeInSeconds)
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(delayTimeInSeconds);
            _timer.Tick += (s, e) => ForceNotification();
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Copied first, so a range taken from this collection itself can be added.
            foreach (T item in items.ToList())
            {
                Add(item);
            }
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
            {
                Remove(item);
            }
        }

        /// <summary>
        /// Raises the pending condensed changes now and stops the delay; nothing is raised when
        /// nothing changed.
        /// </summary>
        public void ForceNotification()
        {
            _timer.Stop();
            if (_pendingAdded.Count == 0 && _pendingRemoved.Count == 0)
            {
                return;
            }

            var args = new CondensedCollectionChangedEventArgs(_pendingAdded.Cast<object>(), _pendingRemoved.Cast<object>());
            _pendingAdded.Clear();
            _pendingRemoved.Clear();
            CollectionChangedCondensed?.Invoke(this, args);
            FinalizeCollection();
        }

        public void FinalizeCollection() => CollectionFinalized?.Invoke(this);

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            noteAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            noteRemoved(item);
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            noteRemoved(old);
            noteAdded(item);
        }

        protected override void ClearItems()
        {
            List<T> old = this.ToList();
            base.ClearItems();
            foreach (T item in old)
            {
                noteRemoved(item);
            }
        }

        private void noteAdded(T item)
        {
            // A removal still pending for the same item cancels out.
            if (!_pendingRemoved.Remove(item))
            {
                _pendingAdded.Add(item);
            }
            restartTimer();
        }

        private void noteRemoved(T item)
        {
            if (!_pendingAdded.Remove(item))
            {
                _pendingRemoved.Add(item);
            }
            restartTimer();
        }

        private void restartTimer()
        {
            _timer.Stop();
            _timer.Start();
        }
    }
}
