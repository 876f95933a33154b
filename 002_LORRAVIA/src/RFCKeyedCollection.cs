/*
 * Keyed collection that raises CollectionChanged after each clear, insert, replace or remove, and
 * offers key lookups that do not modify it. Subclasses still supply how a key is taken from an
 * item. A separate class holds snapshot lists of the items added and removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA
{
    public abstract class RFCKeyedCollection<TKey, TValue> : KeyedCollection<TKey, TValue>,
                                                            IReadOnlyObservableKeyedCollection<TKey, TValue>,
                                                            INotifyCollectionChanged,
                                                            IReadOnlyCollection<TValue>
    {
        public bool ReadOnlyContainsKey(TKey key)
        {
            return base.Contains(key);
        }

        public bool ReadOnlyTryGetValue(TKey key, out TValue value)
        {
            // Contains and then the indexer look the key up twice. On a miss, value is
            // default(TValue).
            bool found = base.Contains(key);
            if (found)
            {
                value = base[key];
                return found;
            }
            value = default(TValue);
            return found;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void ClearItems()
        {
            base.ClearItems();
            // Reset carries no items, so listeners must reread the whole collection.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, TValue item)
        {
            base.InsertItem(index, item);
            // This fires after base.InsertItem, so handlers already find the item by key. The args
            // carry no index.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        protected override void SetItem(int index, TValue item)
        {
            // The old item is read before base.SetItem overwrites the slot; reading it afterwards
            // would report the new item as the old one too.
            object oldItem = this.Items[index];
            base.SetItem(index, item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem));
        }

        protected override void RemoveItem(int index)
        {
            // This is captured before removal, because afterwards the slot no longer holds it.
            object oldItem = this.Items[index];
            base.RemoveItem(index);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem));
        }
    }

    /// <summary>
    /// The constructor copies both sequences into new lists, so later changes to the sources do not
    /// show here. A null sequence throws from the List constructor.
    /// </summary>
    public class CondensedCollectionChangedEventArgs
    {
        public List<object> AddedItems { get; private set; }
        public List<object> RemovedItems { get; private set; }

        public CondensedCollectionChangedEventArgs(IEnumerable<object> addedItems,
                                                   IEnumerable<object> removedItems)
        {
            AddedItems = new List<object>(addedItems);
            RemovedItems = new List<object>(removedItems);
        }
    }
}
