/*
 * ObservableCollection that raises PreviewCollectionChanged before each insert, move, remove,
 * replace or clear reaches the base class, so listeners see the collection still in its old state;
 * the base class then raises the usual CollectionChanged afterwards. CollectionFinalized is raised
 * only by FinalizeCollection. The read-only wrapper subscribes to both events of the collection it
 * wraps and re-raises them with itself as sender, so bindings get the preview and finalized
 * signals without write access.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LORRAVIA
{
    public class FinalizableObservableCollection<T> : ObservableCollection<T>, IFinalizableCollection, INotifyPreviewCollectionChanged
    {
        public event NotifyCollectionFinalized CollectionFinalized;
        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;
        public void FinalizeCollection() => CollectionFinalized?.Invoke(this);

        /// <summary>
        /// Each item goes through Add and so raises its own preview and CollectionChanged pair;
        /// there is no batching and no single reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Remove(item);
            }
        }

        /// <summary>
        /// Removes at the same index count times because later items shift down after each removal,
        /// e.g. start 2 and count 3 drops the items first found at 2, 3 and 4.
        /// </summary>
        public void RemoveRange(int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                RemoveAt(start);
            }
        }

        protected override void ClearItems()
        {
            // The Reset preview carries no items, so listeners must read what they need now,
            // before base.ClearItems empties the list.
            NotifyPreviewChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            base.ClearItems();
        }

        protected override void InsertItem(int index, T item)
        {
            NotifyPreviewChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            base.InsertItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            NotifyCollectionChangedEventArgs moveRequest = null;
            // Note, oldIndex may be out of range; in this case the notification
            // is nulled to protect the call to INotifyPreviewCollectionChanged.
            if (Count > oldIndex)
            {
                moveRequest = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, this[oldIndex], newIndex, oldIndex);
            }

            NotifyPreviewChange(moveRequest);
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(int index)
        {
            NotifyCollectionChangedEventArgs removeRequest = null;
            // Note, index may be out of range; in this case the notification
            // is nulled to protect the call to INotifyPreviewCollectionChanged.
            if (Count > index)
            {
                removeRequest = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this[index], index);
            }

            NotifyPreviewChange(removeRequest);
            base.RemoveItem(index);
        }

        /// <summary>
        /// The Replace arguments carry the new item and this[index], which is still the old item
        /// because the preview runs before base.SetItem.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            NotifyCollectionChangedEventArgs replaceRequest = null;
            // Note, index may be out of range; in this case the notification
            // is nulled to protect the call to INotifyPreviewCollectionChanged.
            if (Count > index)
            {
                replaceRequest = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, this[index], index);
            }

            NotifyPreviewChange(replaceRequest);
            base.SetItem(index, item);
        }

        /// <summary>
        /// Null arguments, produced when an index is out of range, are dropped here so listeners
        /// never receive a null.
        /// </summary>
        protected void NotifyPreviewChange(NotifyCollectionChangedEventArgs args)
        {
            if (args != null)
            {
                PreviewCollectionChanged?.Invoke(this, args);
            }
        }
    }

    public class ReadOnlyFinalizableObservableCollection<T> : ReadOnlyObservableCollection<T>, IFinalizableCollection, INotifyPreviewCollectionChanged
    {
        public event NotifyCollectionFinalized CollectionFinalized;
        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;
        /// <summary>
        /// The wrapped collection's event delegates hold references to this wrapper, so it stays
        /// reachable as long as that collection does.
        /// </summary>
        public ReadOnlyFinalizableObservableCollection(FinalizableObservableCollection<T> baseCollection) : base(baseCollection)
        {
            baseCollection.PreviewCollectionChanged += BasePreviewCollectionChanged;
            baseCollection.CollectionFinalized += BaseCollectionFinalized;
        }

        private void BasePreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            PreviewCollectionChanged?.Invoke(this, args);
        }

        private void BaseCollectionFinalized(object sender)
        {
            CollectionFinalized?.Invoke(this);
        }
    }
}
