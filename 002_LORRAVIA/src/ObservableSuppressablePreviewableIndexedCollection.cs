/*
 * A list that raises a PreviewCollectionChanged event before each change happens, and can group
 * many changes into a single Reset notification. beginSuppressedActions and endSuppressedActions
 * keep a nesting counter. The outermost begin saves the current items in PreSuppressedCollection
 * and raises a preview Reset. While the counter is above zero, per-item previews and
 * CollectionChanged are held back. The last end raises one CollectionChanged Reset and drops the
 * saved items. The read-only view subscribes to the source's preview event, forwards it under its
 * own independent counter, and exposes the base's CollectionChanged publicly.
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
        /// Depth of open beginSuppressedActions calls; zero means notifications flow normally. The
        /// counter is unsigned, so every end must follow a matching begin.
        /// </summary>
        private UInt32 _suppressNotificationLevel;
        /// <summary>
        /// Items as they were when the outermost suppression began; null whenever no suppression is
        /// open.
        /// </summary>
        private T[] _preSuppressedCollection;


        public bool SuppressNotification { get { return 0 < _suppressNotificationLevel; } }
        public T[] PreSuppressedCollection { get { return _preSuppressedCollection; } }


        /// <summary>
        /// With suppress, listeners get one preview Reset before and one CollectionChanged Reset
        /// after, not one event per item. The finally block closes the suppression even if
        /// enumerating items throws, so notifications are not left held back.
        /// </summary>
        public void ClearAndAddRange(IEnumerable<T> items, bool suppress = true)
        {
            try
            {
                if (suppress)
                {
                    beginSuppressedActions();
                }
                this.Clear();
                CollectionUtil.AddRange(this, items);
            }
            finally
            {
                if (suppress)
                {
                    endSuppressedActions();
                }
            }
        }

        /// <summary>
        /// Same bracketing as ClearAndAddRange, but existing items are kept.
        /// </summary>
        public void AddRange(IEnumerable<T> items, bool suppress = true)
        {
            try
            {
                if (suppress)
                {
                    beginSuppressedActions();
                }
                CollectionUtil.AddRange(this, items);
            }
            finally
            {
                if (suppress)
                {
                    endSuppressedActions();
                }
            }
        }

        /// <summary>
        /// Only the outermost call saves items and raises the preview; nested calls just deepen the
        /// level. Example: a caller opens a suppression (level 1), then calls AddRange, which goes
        /// to 2 and back to 1, so no Reset fires until the caller's end brings the level to 0.
        /// </summary>
        public void beginSuppressedActions()
        {
            if (_suppressNotificationLevel == 0)
            {
                // The items are saved before the preview is raised, so preview handlers can
                // already read PreSuppressedCollection.
                _preSuppressedCollection = this.ToArray();
                if (PreviewCollectionChanged != null)
                {
                    PreviewCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
            ++_suppressNotificationLevel;
        }

        /// <summary>
        /// The level is lowered first, so the Reset below passes the OnCollectionChanged filter.
        /// The saved items are cleared only afterwards, so Reset handlers can still compare against
        /// them.
        /// </summary>
        public void endSuppressedActions()
        {
            --_suppressNotificationLevel;
            if (_suppressNotificationLevel == 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                _preSuppressedCollection = null;
            }
        }

        #region INotifyPreviewCollectionChanged Members

        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;

        #endregion

        /// <summary>
        /// Every preview in these overrides is raised before the base call, so handlers see the
        /// collection still in its old state.
        /// </summary>
        protected override void ClearItems()
        {
            if (!SuppressNotification && PreviewCollectionChanged != null)
            {
                PreviewCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            base.ClearItems();
        }

        protected override void InsertItem(int index, T item)
        {
            if (!SuppressNotification && PreviewCollectionChanged != null)
            {
                PreviewCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            }
            base.InsertItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (!SuppressNotification && PreviewCollectionChanged != null)
            {
                // Argument order is item, new index, old index, as that
                // NotifyCollectionChangedEventArgs constructor expects.
                PreviewCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, this[oldIndex], newIndex, oldIndex));
            }
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(int index)
        {
            if (!SuppressNotification && PreviewCollectionChanged != null)
            {
                PreviewCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this[index], index));
            }
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            if (!SuppressNotification && PreviewCollectionChanged != null)
            {
                // Argument order is the new item, the item being replaced, then the index.
                PreviewCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, this[index], index));
            }
            base.SetItem(index, item);
        }

        /// <summary>
        /// Drops every change event while suppressed, including the ones the base raises for each
        /// item operation. The Reset from endSuppressedActions is the only event that follows a
        /// batch.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }
    }


    /// <summary>
    /// Read-only view whose suppression level is separate from the wrapped collection's. It
    /// forwards the source's previews, with itself as sender, unless the view itself is suppressed.
    /// </summary>
    public class ReadOnlySuppressablePreviewableObservableCollection<T> : ReadOnlyObservableCollection<T>
    {
        private UInt32 _suppressNotificationLevel;
        private T[] _preSuppressedCollection;


        public ReadOnlySuppressablePreviewableObservableCollection(SuppressablePreviewableObservableCollection<T> collection) : base(collection)
        {
            // The source's event now holds a reference to this view through the handler.
            collection.PreviewCollectionChanged += this.OnPreviewCollectionChanged;
        }

        public bool SuppressNotification { get { return 0 < _suppressNotificationLevel; } }
        public T[] PreSuppressedCollection { get { return _preSuppressedCollection; } }


        public void beginSuppressedActions()
        {
            if (_suppressNotificationLevel == 0)
            {
                _preSuppressedCollection = this.ToArray();
                if (PreviewCollectionChanged != null)
                {
                    PreviewCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
            ++_suppressNotificationLevel;
        }

        public void endSuppressedActions()
        {
            --_suppressNotificationLevel;
            if (_suppressNotificationLevel == 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                _preSuppressedCollection = null;
            }
        }

        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;

        /// <summary>
        /// The base's change event (protected there), open to listeners of the view.
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }

        /// <summary>
        /// Re-raises with this view as sender rather than the source collection.
        /// </summary>
        protected void OnPreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressNotification && PreviewCollectionChanged != null)
            {
                PreviewCollectionChanged(this, e);
            }
        }

        /// <summary>
        /// Also drops the changes the base relays from the source while this view is suppressed.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!SuppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
