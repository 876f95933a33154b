/*
 * Defines the contract and abstract base for observable collections that identify positions by
 * iterator providers instead of integer indexes. It also defines the event argument type that
 * carries those positions. The abstract class leaves storage and notification to subclasses. It
 * offers empty virtual hooks (AddItem, ClearItems, MoveItem, RemoveItem, SetItem) that
 * implementations call before mutating, so a further subclass can react to each change.
 * NotifyNonIndexedCollectionChangedEventArgs extends the standard
 * NotifyCollectionChangedEventArgs, adding old and new location providers and hiding the index
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security.Permissions;

namespace LORRAVIA
{
    /// <summary>
    /// Mirrors the ICollection&lt;T&gt; surface, replacing index access with Get, Set and Move
    /// driven by iterator providers; items must raise PropertyChanged.
    /// </summary>
    public interface IObservableNonIndexedCollection<T> : INotifyNonIndexedCollectionChanged, INotifyPropertyChanged where T : INotifyPropertyChanged
    {
        void Add(T item);
        void Clear();
        bool Contains(T item);
        void CopyTo(T[] array, int arrayIndex);
        int Count { get; }
        bool IsReadOnly { get; }
        IEnumerator<T> GetEnumerator();
        bool Remove(T item);
        void Set(INonIndexedCollectionIteratorProvider iterator, T value);
        T Get(INonIndexedCollectionIteratorProvider iterator);
        void Move(INonIndexedCollectionIteratorProvider oldLocation, INonIndexedCollectionIteratorProvider newLocation);
    }

    /// <summary>
    /// Also implements ICollection&lt;T&gt;, so instances can be passed where a standard collection
    /// is expected; the non-generic enumerator forwards to the abstract generic one.
    /// </summary>
    public abstract class ObservableNonIndexedCollection<T> : IObservableNonIndexedCollection<T>, ICollection<T> where T : INotifyPropertyChanged
    {
        protected ObservableNonIndexedCollection()
        {
        }

        public abstract int Count
        {
            get;
        }

        public abstract bool IsReadOnly
        {
            get;
        }

        public abstract event NotifyNonIndexedCollectionChangedEventHandler CollectionChanged;
        public abstract event PropertyChangedEventHandler PropertyChanged;

        public abstract void Add(T item);
        public abstract void Clear();
        public abstract bool Contains(T item);
        public abstract void CopyTo(T[] array, int arrayIndex);
        public abstract IEnumerator<T> GetEnumerator();
        public abstract bool Remove(T item);
        public abstract void Set(INonIndexedCollectionIteratorProvider iterator, T value);
        public abstract T Get(INonIndexedCollectionIteratorProvider iterator);
        public abstract void Move(INonIndexedCollectionIteratorProvider oldLocation, INonIndexedCollectionIteratorProvider newLocation);

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Each hook is empty by default. ObservableLinkedList calls the hooks before touching its
        /// list, so an override sees the state prior to the change.
        /// </summary>
        protected virtual void AddItem(T item)
        {
        }

        protected virtual void ClearItems()
        {
        }

        protected virtual void MoveItem(INonIndexedCollectionIteratorProvider newLocation, INonIndexedCollectionIteratorProvider oldLocation)
        {
        }

        protected virtual void RemoveItem(T item)
        {
        }

        protected virtual void SetItem(INonIndexedCollectionIteratorProvider iteratorProvider, T value)
        {
        }
    }
    /// <summary>
    /// Include a pointer to the location in the collection of the item.
    /// This is updated whenever an item is moved in the collection
    /// The pointer may be null for remove operations
    /// </summary>
    public class NotifyNonIndexedCollectionChangedEventArgs : NotifyCollectionChangedEventArgs
    {
        /// <summary>
        /// Both stay null unless the four-argument location constructor is used, as with add, reset
        /// and remove events.
        /// </summary>
        private INonIndexedCollectionIteratorProvider _oldLocation;
        private INonIndexedCollectionIteratorProvider _newLocation;

        public NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction action) : base(action)
        {
        }

        public NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem) : base(action, changedItem)
        {
        }

        public NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction action, System.Collections.IList changedItems) : base(action, changedItems)
        {
        }

        public NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem) : base(action, newItem, oldItem)
        {
        }

        public NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction action, System.Collections.IList newItems, System.Collections.IList oldItems) : base(action, newItems, oldItems)
        {
        }

        /// <summary>
        /// The base overload taking an item and two indexes is accepted by
        /// NotifyCollectionChangedEventArgs only for Move, so this constructor serves move
        /// notifications. Both indexes are passed as 0, and the real positions travel in the
        /// provider fields.
        /// </summary>
        public NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem, 
            INonIndexedCollectionIteratorProvider newLocation, INonIndexedCollectionIteratorProvider oldLocation) : 
            base(action, changedItem, 0, 0)
        {
            _oldLocation = oldLocation;
            _newLocation = newLocation;
        }

        /// <summary>
        /// Hidden with new and marked Obsolete with error set to true, so reading it through this
        /// type fails to compile. A reference typed as NotifyCollectionChangedEventArgs still
        /// reaches the base property.
        /// </summary>
        [Obsolete("These are not supported with non-indexed events.", true), EditorBrowsable(EditorBrowsableState.Never)]
        public new int OldStartingIndex => -1;

        [Obsolete("These are not supported with non-indexed events.", true), EditorBrowsable(EditorBrowsableState.Never)]
        public new int NewStartingIndex => -1;

        /// <summary>
        /// Iterator used to specify the prior location of this item
        /// </summary>
        public INonIndexedCollectionIteratorProvider OldLocation => _oldLocation;
        /// <summary>
        /// Iterator used to specify the new location of this item
        /// </summary>
        public INonIndexedCollectionIteratorProvider NewLocation => _newLocation;
    }
}
