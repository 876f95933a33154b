/*
 * Collection-notification contracts. They cover a change event for collections without indexes, a
 * preview change event that uses the standard handler, a linked-list node iterator, an item that
 * can ask for a replace notification, and a read-only keyed collection.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LORRAVIA
{
    public interface INotifyNonIndexedCollectionChanged
    {
        event NotifyNonIndexedCollectionChangedEventHandler CollectionChanged;
    }

    public interface INotifyPreviewCollectionChanged
    {
        event NotifyCollectionChangedEventHandler PreviewCollectionChanged;
    }

    public interface IObservableLinkedListIteratorProvider<T> : INonIndexedCollectionIteratorProvider
    {
        LinkedListNode<T> Iterator { get; }
    }

    public interface IObservableModifiableItem : INotifyPropertyChanged
    {
        bool ShouldFireReplaceChange();
    }

    // IObservableNonIndexedCollection<T> is declared once, with its change events, in
    // ObservableNonIndexedCollection.cs.

    public interface IReadOnlyObservableKeyedCollection<TKey, TValue> : INotifyCollectionChanged, IReadOnlyCollection<TValue>
    {
        bool ReadOnlyContainsKey(TKey key);
        /// <summary>
        /// Follows the TryGetValue pattern: it returns whether the key was found and passes the
        /// value out through the out parameter.
        /// </summary>
        bool ReadOnlyTryGetValue(TKey key, out TValue value);
    }
}
