/*
 * A keyed collection that raises CollectionChanged after each insert, replace, remove or clear
 * made by the base class. It adds read-only lookup methods for IReadOnlyObservableKeyedCollection.
 * Derived types still supply how a key is taken from each item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;

namespace LORRAVIA
{
    public abstract class RFCKeyedCollection<TKey, TValue> : KeyedCollection<TKey, TValue>, IReadOnlyObservableKeyedCollection<TKey, TValue>
    {
        public bool ReadOnlyContainsKey(TKey key) => Contains(key);
        /// <summary>
        /// Looks up the key twice, once with Contains and once with the indexer. On a miss, it sets
        /// value to default and returns false.
        /// </summary>
        public bool ReadOnlyTryGetValue(TKey key, out TValue value)
        {
            bool result = Contains(key);
            if (result)
            {
                value = this[key];
                return result;
            }
            value = default;
            return result;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// A clear raises Reset without listing items, because the removed items are no longer
        /// available.
        /// </summary>
        protected override void ClearItems() {
            base.ClearItems();
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        protected override void InsertItem(int index, TValue item) {
            base.InsertItem(index, item);
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }
        protected override void SetItem(int index, TValue item) {
            // The old item is read before base.SetItem overwrites it, so the Replace event can
            // carry both the new and the old item.
            TValue oldItem = Items[index];
            base.SetItem(index, item);
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem));
        }
        protected override void RemoveItem(int index) {
            // The item is captured before removal, because after base.RemoveItem the index no
            // longer refers to it.
            TValue oldItem = Items[index];
            base.RemoveItem(index);
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem));
        }
    }
}
