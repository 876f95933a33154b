/*
 * Debounces change notification for a collection of INotifyPropertyChanged items. Every insert,
 * move, remove, replace or clear, and every PropertyChanged from an item, restarts one
 * DispatcherTimer. Only when the delay passes with no further change does the tick raise
 * CollectionFinalized, so a burst of edits ends in a single notification. While the timer runs,
 * the OnCollectionChanged override uses the change arguments only to subscribe new items and
 * unsubscribe old ones, and it does not pass them on to the base event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using System.Collections.Specialized;

namespace LORRAVIA
{
    public class DelayedObservablePropertyCollection<T> : ObservableCollection<T>, IFinalizableCollection where T : INotifyPropertyChanged
    {
        #region Properties

        private DispatcherTimer _timer;

        #endregion

        #region Event Handlers

        public event NotifyCollectionFinalized CollectionFinalized;

        #endregion

        #region Constructors

        public DelayedObservablePropertyCollection() : base()
        {
            InitializeTimer(0.5);

            CollectionChanged += DelayedCollectionChangedHandler;
        }

        public DelayedObservablePropertyCollection(double delayTime) : base()
        {
            InitializeTimer(delayTime);

            CollectionChanged += DelayedCollectionChangedHandler;
        }

        /// <summary>
        /// Takes the delay from the source when it is the same collection type, otherwise 0.5
        /// seconds.
        /// </summary>
        public DelayedObservablePropertyCollection(IEnumerable<T> otherCollection)
            : this(otherCollection, (otherCollection as DelayedObservablePropertyCollection<T>)?._timer.Interval.TotalSeconds ?? 0.5)
        {
        }

        public DelayedObservablePropertyCollection(IEnumerable<T> otherCollection, double delayTime) : base(otherCollection)
        {
            InitializeTimer(delayTime);

            // Items handed to the base constructor do not pass through InsertItem, so they are
            // subscribed here; null items are skipped.
            foreach (T item in Items)
            {
                if (item != null)
                    item.PropertyChanged += DelayCollectionPropertyChangedHandler;
            }

            CollectionChanged += DelayedCollectionChangedHandler;
        }

        #endregion

        #region Methods

        private void InitializeTimer(double delayTime)
        {
            _timer = new DispatcherTimer();
            _timer.Tick += NotifyOfCollectionChanged;
            _timer.Interval = TimeSpan.FromSeconds(delayTime);
        }

        /// <summary>
        /// Stops the timer first, so that OnCollectionChanged sees it disabled and raises
        /// CollectionFinalized rather than restarting it.
        /// </summary>
        protected void NotifyOfCollectionChanged(object sender, EventArgs e)
        {
            _timer.Stop();
            OnCollectionChanged(null);
        }

        /// <summary>
        /// The tick passes null arguments, which skip both loops.
        /// </summary>
        protected void DelayedCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args?.NewItems != null)
            {
                foreach (var item in args.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += DelayCollectionPropertyChangedHandler;
                }
            }

            if (args?.OldItems != null)
            {
                foreach (var item in args.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= DelayCollectionPropertyChangedHandler;
                }
            }
        }

        /// <summary>
        /// Restarts the delay. With 0.5 s, changes at 0, 0.3 and 0.6 s give one CollectionFinalized
        /// at about 1.1 s.
        /// </summary>
        protected void DelayCollectionPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Unsubscribes every item here because the reset change that clearing produces carries no
        /// OldItems, so the handler could not do it.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var item in Items)
            {
                item.PropertyChanged -= DelayCollectionPropertyChangedHandler;
            }
            
            _timer.Stop();
            _timer.Start();

            base.ClearItems();
        }

        /// <summary>
        /// Each Add restarts the timer, so a batch added in one go ends in one CollectionFinalized
        /// once the delay has passed.
        /// </summary>
        public void AddRange(ObservableCollection<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The timer is restarted before the base call, so it is running when the base raises the
        /// change and OnCollectionChanged takes the delaying branch.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            _timer.Stop();
            _timer.Start();

            base.InsertItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            _timer.Stop();
            _timer.Start();

            base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(int index)
        {
            _timer.Stop();
            _timer.Start();

            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            _timer.Stop();
            _timer.Start();

            base.SetItem(index, item);
        }

        /// <summary>
        /// Runs for both real changes and the tick's null call; only the tick path, with the timer
        /// stopped, reaches CollectionFinalized.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
                _timer.Start();
                DelayedCollectionChangedHandler(this, e);
                return;
            }

            CollectionFinalized?.Invoke(this);
        }

        /// <summary>
        /// Cancels any pending delay and raises CollectionFinalized at once.
        /// </summary>
        public void ForceNotification()
        {
            NotifyOfCollectionChanged(null, null);
        }

        #endregion
    }

}
