/*
 * Collections that are addressed by iterator providers instead of indices: items are read, set and
 * moved at provider positions, and a linked-list provider exposes its LinkedListNode.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public interface IObservableModifiableItem : System.ComponentModel.INotifyPropertyChanged
    {
        bool ShouldFireReplaceChange();
    }

    public interface IObservableLinkedListIteratorProvider<T> : INonIndexedCollectionIteratorProvider
    {
        LinkedListNode<T> Iterator { get; }
    }

    public interface IObservableNonIndexedCollection<T> : ICollection<T>
    {
        /// <summary>
        /// The destination comes first and the source second.
        /// </summary>
        void Move(INonIndexedCollectionIteratorProvider newLocation, INonIndexedCollectionIteratorProvider oldLocation);
        void Set(INonIndexedCollectionIteratorProvider iterator, T value);
        T Get(INonIndexedCollectionIteratorProvider iterator);
    }
}
