using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace LORRAVIA
{
    // Delayed, incrementally-updating ObservableCollection whose change notifications
    // are batched and dispatched by a DispatcherTimer on the thread that created it.
    /*
     *  Insertions, moves, removals, replacements and clears are queued as change notifications
     *  while the timer keeps being restarted. Once the timer ticks, either a single queued
     *  notification is raised, or, if a reset is queued or more than one change
     *  arrived, a single reset notification is raised instead.
     *  
     *  AddRange, RemoveRange and ClearAndAddRange suspend the queued notifications while
     *  they run and raise a reset once done. Note that ClearAndAddRange() must be called
     *  on the GUI thread.
     *  
     *  Listeners of PreviewCollectionChanged are notified immediately, before each
     *  change is applied to the collection.
     */
    public class DelayedObservableCollection<T> : ObservableCollection<T>, INotifyPreviewCollectionChanged, IFinalizableCollection
    {
        /// <summary>
        /// Interval in seconds passed to TimeSpan.FromSeconds; 0.01 gives the 10 ms delay named in
        /// the constructor summaries.
        /// </summary>
        public const double defaultDelayTime = 0.01; // sec

        private DispatcherTimer _timer;
        private Queue<NotifyCollectionChangedEventArgs> _delayedChanges;
        /// <summary>
        /// While false, item overrides write straight to Items or the base method and queue
        /// nothing, and OnCollectionChanged drops events while the timer is stopped.
        /// </summary>
        private bool handleCollectionChanged = true;

        /** The constructors are defined in, respectively, construction, working with other collections,
         *  initializing components, and interacting with external classes that want to temporarily disable
         *  notifications.
         */

        #region Construction
        /// <summary>
        /// Initializes an instance of a delayed, observable collection (GUI safe) of
        /// indefinite length (ready for insertion) with notifier delay of 10 ms.
        /// </summary>
        public DelayedObservableCollection() : this(defaultDelayTime) { }

        /// <summary>
        /// Initializes an empty delayed, observable collection (GUI safe) with the given notifier delay.
        /// </summary>
        public DelayedObservableCollection(double delayTimeInSeconds)
        {
            InitializeComponents(delayTimeInSeconds);
        }
        #endregion
        #region Working with Other Collections
        /// <summary>
        /// Initializes an incremental, observable collection (GUI safe) filled initially
        /// with elements from a given IEnumerable<T> collection, with notifier delay of 10 ms,
        /// or the delay of the given collection if it is itself delayed.
        /// </summary>
        public DelayedObservableCollection(IEnumerable<T> otherCollection) : base(otherCollection)
        {
            double updateDelay = defaultDelayTime;
            if (otherCollection is DelayedObservableCollection<T>)
            {
                // Copies only the source's interval; its queued changes and subscribers are not
                // carried over.
                var dsTimer = (otherCollection as DelayedObservableCollection<T>)._timer;
                updateDelay = dsTimer.Interval.TotalSeconds;
            }
            InitializeComponents(updateDelay);
        }

        /// <summary>
        /// Initializes an incremental, observable collection (GUI safe) filled initially
        /// with elements from a given IEnumerable<T>, with the given notifier delay.
        /// </summary>
        /// <param name="otherCollection">IEnumerable<T> initially containing elements to store.</param>
        public DelayedObservableCollection(IEnumerable<T> otherCollection, double delayTimeInSeconds) : base(otherCollection)
        {
            InitializeComponents(delayTimeInSeconds);
        }
        #endregion
        #region Initialization
        /// <summary>
        /// Programatically configures timer, delayed storage queue for OnCollectionChanged requests.
        /// </summary>
        protected void InitializeComponents(double delayTimeInSeconds)
        {
            // Stores timer, and attach its Tick to notifying main thread of OnCollectionChanged events.
            // This way, notifications are not so frequent as to block the entire GUI.
            _timer = new DispatcherTimer();
            // The timer is created on the calling thread's Dispatcher, so ticks, and with them all
            // queued notifications, run on that thread.
            _timer.Tick += NotifyOfCollectionChanged;
            _timer.Interval = TimeSpan.FromSeconds(delayTimeInSeconds);

            _delayedChanges = new Queue<NotifyCollectionChangedEventArgs>();
        }
        #endregion
        #region External Control
        /// <summary>
        /// Disables dispatch of GUI collection changed notifications until safe
        /// continuation has been assured.
        /// </summary>
        public void DisableHandleCollectionChanged()
        {
            _timer.Stop();

            handleCollectionChanged = false;
        }

        /// <summary>
        /// Enables dispatch of GUI collection changed notifications
        /// if and only if safe continuation has been assured.
        /// </summary>
        public void EnableHandleCollectionChanged()
        {
            // The timer is started before the flag is set, so ForceNotification and the reset
            // below reach OnCollectionChanged with the timer enabled and only restart it;
            // listeners get the reset on the next tick.
            _timer.Start();

            handleCollectionChanged = true;
            ForceNotification();

            // Raised by hand because the range methods added or removed items with the built-in
            // notifications suppressed.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion Construction

        #region Event Handlers
        /// <summary>
        /// Notifies of the GUI updates queued into the collection.
        /// 
        /// If a reset is queued or the collection is empty, a single reset event is dispatched.
        /// A single change on a large enough collection is dispatched as is. For more than one
        /// change, a reset event is dispatched instead.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void NotifyOfCollectionChanged(object sender, EventArgs e)
        {
            // 'Stops' the timer, prevents this tick invocation from being called repeatedly (if execution time exceeded delay seconds).
            _timer.Stop();

            // If no elements have arrived, there is nothing to do (e.g., last tick did not have elements.)
            if (_delayedChanges.Count == 0)
            {
                return;
            }

            // If there is at least one reset event in the queue, send only a reset event.
            bool hasResetEventInQueue = false;
            // One reset makes every queued Add/Move/Remove index stale, so the whole batch
            // collapses to a single reset.
            foreach (NotifyCollectionChangedEventArgs change in _delayedChanges)
            {
                if (change.Action == NotifyCollectionChangedAction.Reset)
                {
                    hasResetEventInQueue = true;
                    break;
                }
            }
            // With no items left, per-item events would point at indices that no longer exist; a
            // reset is cheaper and stays correct.
            if (hasResetEventInQueue || Count == 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            // Otherwise, if a single event has arrived on a large enough collection, send it. Else send a reset event.
            // 5% of the full data set is an arbitrary threshold.
            else
            {
                // Only one queued change matches the current state of the collection, so it is sent
                // when its ratio to items plus changes is below 0.05, e.g. 1 change on 99 items gives
                // 1/100 = 0.01; several changes, or 1 change on 19 items (0.05), give a reset.
                int totalCount = Count + _delayedChanges.Count;
                if (_delayedChanges.Count == 1 && ((double)_delayedChanges.Count) / totalCount < 0.05)
                {
                    while (_delayedChanges.Count != 0)
                    {
                        // Each dequeued event reaches base.OnCollectionChanged only because the
                        // timer was stopped above; with the timer running, OnCollectionChanged
                        // would just restart it.
                        OnCollectionChanged(_delayedChanges.Dequeue());
                    }
                }
                else
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
            // Also empties the queue when a reset was sent, so older entries are not replayed on
            // the next tick.
            _delayedChanges.Clear();

            // Let interested classes know this has been finalized
            CollectionFinalized?.Invoke(this);
        }

        // Ensures calling this method (mainly due to an ObservableCollection function)
        // actually results in continual updates and is not simply ignored.
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Any notice raised while a batch is pending, including ones from the base class, only
            // pushes the tick back; while the timer is stopped it goes straight out unless
            // notifications are disabled.
            if (_timer.IsEnabled)
            {
                // Restarts timer so listeners can populate as best as possible
                _timer.Stop();
                _timer.Start();
            }
            else if (handleCollectionChanged) base.OnCollectionChanged(e);
        }

        #endregion

        #region Public Interface
        /// <summary>
        /// Clears the collection, then adds all elements from the given collection.
        /// 
        /// Note that operating (querying status, adding elements, etc.) while the
        /// Collection finishes updating will cause issues, as GUI fails to automatically
        /// update in such cases.
        /// </summary>
        /// <param name="items">Items to "overwrite" the current collection with.</param>
        public void ClearAndAddRange(IEnumerable<T> items)
        {
            // Clear runs with notifications enabled, so it queues a reset and restarts the timer
            // before AddRange disables them.
            Clear();
            AddRange(items);
        }

        /// <summary>
        /// Batch-deletes a collection of indexed items.
        /// This operation incurs O(Count) cost regardless of indices
        /// selected for deletion.
        /// </summary>
        /// <param name="to_delete">Indices to drop.</param>
        public void DeleteIndexedItems(IEnumerable<int> to_delete)
        {
            // Calling Any() on a lazy sequence enumerates it an extra time before Except reads it.
            if (to_delete == null || !to_delete.Any())
            {
                return;
            }

            // Keeps the surviving items in their original order; duplicate or out-of-range indices
            // in to_delete have no effect.
            T[] new_graph_data =
                    Enumerable.Range(0, Count).Except(to_delete).Where(idx => this.ValidIndex(idx)).
                        Select(idx => this[idx]).ToArray();

            ClearAndAddRange(new_graph_data);
        }
        #endregion

        #region ObservableCollection Methods Overridden
        /// <summary>
        /// Add all items from the collection enumeration into the DelayedObservable,
        /// bypassing per-item notifications.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            // Each Add during the loop takes the InsertItem path with the flag off, so nothing is
            // queued per item.
            DisableHandleCollectionChanged();
            foreach (T item in items)
            {
                Add(item);
            }
            EnableHandleCollectionChanged();
        }

        /// <summary>
        /// Removes all items from the collection enumeration
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            DisableHandleCollectionChanged();
            foreach (T item in items)
            {
                Remove(item);
            }
            EnableHandleCollectionChanged();
        }

        /// <summary>
        /// Removes the set of consecutive items from the given index to
        /// count elements further.
        /// </summary>
        public void RemoveRange(int start, int count)
        {
            DisableHandleCollectionChanged();
            // Always removes at start because later items shift down after each removal; count
            // past the end throws part-way through.
            for (int i = start; i < start + count; i++)
            {
                RemoveAt(start);
            }
            EnableHandleCollectionChanged();
        }

        protected override void ClearItems()
        {
            if (handleCollectionChanged)
            {
                // Stops and restarts a timer, preventing timer tick from triggering. Notices sent out at this time would block GUI thread!
                _timer.Stop();
                _timer.Start();

                NotifyCollectionChangedEventArgs changeRequest = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                // A Clear queues a reset, which makes the next tick send one reset whatever else
                // is queued.
                ProcessAction(changeRequest, () => base.ClearItems());
            }
            else
            {
                base.ClearItems();
            }
        }

        protected override void InsertItem(int index, T item)
        {
            if (handleCollectionChanged)
            {
                // Restarts a timer to prevent timer tick from triggering. Notices sent out at this time would block GUI thread!
                _timer.Stop();
                _timer.Start();

                // Pushes an event onto the queue to indicate an item has been added.
                var changeRequest = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index);
                // Preview listeners see the change before the item is inserted; the event is
                // queued only after the insert succeeds.
                ProcessAction(changeRequest, () => base.InsertItem(index, item));
            }
            else
            {
                // Avoids UI errors.
                CheckReentrancy();

                // Adds item to collection.
                Items.Insert(index, item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (handleCollectionChanged)
            {
                // Restarts a timer to prevent timer tick from triggering. Notices sent out at this time
                // would block GUI thread!
                _timer.Stop();
                _timer.Start();

                // Pushes an event onto the queue to indicate an item move request has been seen.
                NotifyCollectionChangedEventArgs moveRequest = null;
                // Note, oldIndex may be out of range; in this case no notification is queued.
                if (Count > oldIndex)
                {
                    // The item is read before the move, while it is still at oldIndex.
                    moveRequest = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, this[oldIndex], newIndex, oldIndex);
                }
                ProcessAction(moveRequest, () => base.MoveItem(oldIndex, newIndex));
            }
            else
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }

        protected override void RemoveItem(int index)
        {
            if (handleCollectionChanged)
            {
                // Restarts a timer to prevent timer tick from triggering. Notices sent out at this time would block GUI thread!
                _timer.Stop();
                _timer.Start();

                // Pushes an event onto the queue to indicate an item remove request has been seen.
                NotifyCollectionChangedEventArgs removeRequest = null;
                // Note, index may be out of range; in this case no notification is queued.
                if (Count > index)
                {
                    // The removed item must be captured here; after base.RemoveItem it is gone
                    // from the collection.
                    removeRequest = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this[index], index);
                }
                ProcessAction(removeRequest, () => base.RemoveItem(index));
            }
            else
            {
                // Avoids UI errors.
                CheckReentrancy();

                // Removes item from collection.
                Items.RemoveAt(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            if (handleCollectionChanged)
            {
                // Restarts a timer to prevent timer tick from triggering. Notices sent out at this time would block GUI thread!
                _timer.Stop();
                _timer.Start();

                // Pushes an event onto the queue to indicate an item replacement has been seen.
                NotifyCollectionChangedEventArgs addRequest = null;
                // With an out-of-range index no event is built, so the base call throws without a
                // preview having been raised.
                if (Count > index)
                {
                    // Event holds the new item and, from this[index], the old one read before the
                    // replacement.
                    addRequest = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, this[index], index);
                }
                ProcessAction(addRequest, () => base.SetItem(index, item));
            }
            else
            {
                base.SetItem(index, item);
            }
        }
        #endregion

        #region Protected Helper Methods
        public void ForceNotification()
        {
            // Runs the tick handler directly; it stops the timer, so any pending delayed tick is
            // cancelled.
            NotifyOfCollectionChanged(null, null);
        }

        protected void ProcessAction(NotifyCollectionChangedEventArgs args, Action collectionAction)
        {
            // Order matters: preview, then mutation, then queue. If the mutation throws, nothing
            // is queued.
            NotifyPreviewChange(args);
            collectionAction();
            PushChangeToStack(args);
        }
        #endregion

        #region Members
        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;
        public event NotifyCollectionFinalized CollectionFinalized;
        protected void NotifyPreviewChange(NotifyCollectionChangedEventArgs args)
        {
            if (args != null)
            {
                PreviewCollectionChanged?.Invoke(this, args);
            }
        }

        protected void PushChangeToStack(NotifyCollectionChangedEventArgs args)
        {
            if (args != null)
            {
                _delayedChanges.Enqueue(args);
            }
        }
        #endregion
    }

    // Provides a Delayed Observable Collection that is read-only for use as a GUI binding
    // to prevent unwanted alterations to internal data.
    public class ReadOnlyDelayedObservableCollection<T> : ReadOnlyObservableCollection<T>, IFinalizableCollection, INotifyPreviewCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;
        public event NotifyCollectionFinalized CollectionFinalized;

        public ReadOnlyDelayedObservableCollection(DelayedObservableCollection<T> baseCollection) : base(baseCollection)
        {
            // These subscriptions are never removed, so the base collection keeps this wrapper
            // alive for its own lifetime.
            baseCollection.PreviewCollectionChanged += OnBasePreviewCollectionChanged;
            baseCollection.CollectionFinalized += OnBaseCollectionFinalized;
        }

        public void OnBasePreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            PreviewCollectionChanged?.Invoke(this, args);
        }

        public void OnBaseCollectionFinalized(object sender)
        {
            CollectionFinalized?.Invoke(this);
        }
    }
}
