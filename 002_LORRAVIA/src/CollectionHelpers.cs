/*
 * An ObservableCollection that raises PreviewCollectionChanged before each change is applied, and
 * that can batch changes. Between beginSuppressedActions and endSuppressedActions both preview and
 * normal change events are withheld, and the outermost end raises one Reset instead. Suppression
 * calls nest through a counter. The first begin snapshots the items, so handlers can read the
 * prior contents through PreSuppressedCollection until the final Reset. A read-only wrapper relays
 * the source's preview events under its own separate counter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA
{
    public class SuppressablePreviewableObservableCollection<T> : ObservableCollection<T>, INotifyPreviewCollectionChanged
    {
        /// <summary>
        /// Nesting depth of suppression; every endSuppressedActions must follow a matching
        /// beginSuppressedActions.
        /// </summary>
        private UInt32 _suppressNotificationLevel;
        private T[] _preSuppressedCollection; // cache the previous collection during suppression

        public Boolean SuppressNotification => _suppressNotificationLevel > 0;

        public T[] PreSuppressedCollection => _preSuppressedCollection;

        /// <summary>
        /// Replaces all items; with suppress true, listeners get one Reset after the new items are
        /// in, not a clear followed by item events. The finally block ends suppression even if
        /// Clear or AddRange throws, so the counter does not stay raised.
        /// </summary>
        public void ClearAndAddRange(IEnumerable<T> items, Boolean suppress = true)
        {
            try
            {
                if (suppress)
                    beginSuppressedActions();

                Clear();
                ((IList<T>)this).AddRange(items);
            }
            finally
            {
                if (suppress)
                    endSuppressedActions();
            }
        }

        /// <summary>
        /// Appends items with the same suppression and finally handling as ClearAndAddRange; with
        /// suppress false no batching is done here.
        /// </summary>
        public void AddRange(IEnumerable<T> items, Boolean suppress = true)
        {
            try
            {
                if (suppress)
                    beginSuppressedActions();

                ((IList<T>)this).AddRange(items);
            }
            finally
            {
                if (suppress)
                    endSuppressedActions();
            }
        }

        public void beginSuppressedActions()
        {
            // The snapshot and preview Reset happen only at the outermost call, so a nested call,
            // such as AddRange inside an open suppression, only adds depth.
            if (_suppressNotificationLevel == 0) // first suppression request
            {
                _preSuppressedCollection = this.ToArray();
                PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            _suppressNotificationLevel++;
        }

        public void endSuppressedActions()
        {
            // The depth is lowered before the Reset is raised, because the OnCollectionChanged
            // override drops events while it is above zero. The snapshot is cleared only
            // afterwards, so Reset handlers can still compare against it.
            _suppressNotificationLevel--;

            if (_suppressNotificationLevel == 0) // last suppression request removed
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                _preSuppressedCollection = null;
            }
        }

        #region Preview Actions
        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;

        #region ObservableCollection Overrides

        /// <summary>
        /// Each override raises the preview before calling base, so handlers see the collection as
        /// it was before the change, and old items are read with this[index] while still present.
        /// </summary>
        protected override void ClearItems()
        {
            if (!SuppressNotification)
                PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            base.ClearItems();
        }

        protected override void InsertItem(Int32 index, T item)
        {
            if (!SuppressNotification)
                PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));

            base.InsertItem(index, item);
        }

        /// <summary>
        /// Move arguments are the item, the new index and the old index, in that order.
        /// </summary>
        protected override void MoveItem(Int32 oldIndex, Int32 newIndex)
        {
            if (!SuppressNotification)
                PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, this[oldIndex], newIndex, oldIndex));

            base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(Int32 index)
        {
            if (!SuppressNotification)
                PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this[index], index));

            base.RemoveItem(index);
        }

        /// <summary>
        /// Replace arguments carry the incoming item, the item being replaced and the index.
        /// </summary>
        protected override void SetItem(Int32 index, T item)
        {
            if (!SuppressNotification)
                PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, this[index], index));

            base.SetItem(index, item);
        }

        #endregion
        #endregion

        #region ObservableCollection Overrides
        /// <summary>
        /// Drops every change notification while suppressed, including those that base raises for
        /// each item during a batch.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressNotification)
                base.OnCollectionChanged(e);
        }
        #endregion
    }

    /// <summary>
    /// Read-only view over a SuppressablePreviewableObservableCollection that relays its preview
    /// events with itself as sender; its depth is independent of the source's, so suppressing here
    /// only silences this view.
    /// </summary>
    public class ReadOnlySuppressablePreviewableObservableCollection<T> : ReadOnlyObservableCollection<T>
    {
        private UInt32 _suppressNotificationLevel;
        private T[] _preSuppressedCollection; // cache the previous collection during suppression

        public ReadOnlySuppressablePreviewableObservableCollection(SuppressablePreviewableObservableCollection<T> collection)
            : base(collection)
        {
            // This subscription links the two; without it the view would never raise
            // PreviewCollectionChanged for source changes.
            collection.PreviewCollectionChanged += OnPreviewCollectionChanged;
        }

        public Boolean SuppressNotification => _suppressNotificationLevel > 0;

        public T[] PreSuppressedCollection => _preSuppressedCollection;

        public void beginSuppressedActions()
        {
            if (_suppressNotificationLevel == 0) // first suppression request
            {
                _preSuppressedCollection = this.ToArray();
                PreviewCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            _suppressNotificationLevel++;
        }

        public void endSuppressedActions()
        {
            _suppressNotificationLevel--;

            if (_suppressNotificationLevel == 0) // last suppression request removed
            {
                // Same order as in the source class: lower the depth, raise the Reset so the
                // override lets it through, then drop the snapshot.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                _preSuppressedCollection = null;
            }
        }

        #region Preview Actions

        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;

        protected void OnPreviewCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressNotification)
                PreviewCollectionChanged?.Invoke(this, e);
        }
        #endregion

        #region ObservableCollection Overrides
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressNotification)
                base.OnCollectionChanged(e);
        }

        #endregion
    }
}
