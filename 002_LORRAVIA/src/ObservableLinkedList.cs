/*
 * Wraps a LinkedList in the non-indexed observable collection contract, so changes are reported by
 * item or by node location instead of by index. Each mutator first calls the matching protected
 * hook of the base class, then changes the list, then raises CollectionChanged. Location-based
 * operations take an INonIndexedCollectionIteratorProvider and cast it to
 * IObservableLinkedListIteratorProvider to reach the LinkedListNode it holds. Holding the node is
 * what makes Move, Set, Get and node removal O(1).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
    public class ObservableLinkedList<T> : ObservableNonIndexedCollection<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds every item; Count, Contains, CopyTo and enumeration all delegate to it.
        /// </summary>
        protected LinkedList<T> _underlyingList;

        public override int Count
        {
            get { return _underlyingList.Count; }
        }

        public override bool IsReadOnly => false;

        public override event NotifyNonIndexedCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Declared to satisfy the interface; nothing in this class raises it.
        /// </summary>
        public override event PropertyChangedEventHandler PropertyChanged;

        public ObservableLinkedList()
        {
            _underlyingList = new LinkedList<T>();
        }

        public ObservableLinkedList(IEnumerable<T> collection)
        {
            _underlyingList = new LinkedList<T>(collection);
        }
        /// <summary>
        /// Add a new item to the end.
        /// </summary>
        /// <Summary>Complexity: O(1)</Summary>
        public override void Add(T item)
        {
            // The hook runs before the list changes, so a subclass override sees the collection in
            // its prior state.
            AddItem(item);
            _underlyingList.AddLast(item);
            CollectionChanged?.Invoke(this, new NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }
         
        public override void Clear()
        {
            ClearItems();
            _underlyingList.Clear();
            // A clear is reported as Reset, which carries no list of the removed items.
            CollectionChanged?.Invoke(this, new NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// Remove an item from the list.
        /// </summary>
        /// <Summary>Complexity: O(n), n being the length of the list.</Summary>
        public override bool Remove(T item)
        {
            RemoveItem(item);
            // Searches from the head and unlinks the first equal item. The Remove event is raised
            // in either case, and the returned flag reports whether an item was unlinked.
            var value = _underlyingList.Remove(item);
            CollectionChanged?.Invoke(this, new NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            return value;
        }
        /// <summary>
        /// Remove an item from the list.
        /// </summary>
        /// <Summary>Complexity: O(1)</Summary>
        public bool Remove(IObservableLinkedListIteratorProvider<T> iteratorProvider)
        {
            RemoveItem(iteratorProvider.Iterator.Value);
            var result = true;
            try
            {
                // LinkedList.Remove(node) throws when the node is null or belongs to another list;
                // any such exception becomes a false result.
                _underlyingList.Remove(iteratorProvider.Iterator);
            }
            catch (Exception)
            {
                result = false;
            }

            CollectionChanged?.Invoke(this, new NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, iteratorProvider.Iterator.Value));
            return result;
        }
        /// <summary>
        /// Move an item from one position to another.
        /// </summary>
        /// <Summary>Complexity: O(1)</Summary>
        public override void Move(INonIndexedCollectionIteratorProvider newLocation, INonIndexedCollectionIteratorProvider oldLocation)
        {
            MoveItem(newLocation, oldLocation);
            var oldLoc = (oldLocation as IObservableLinkedListIteratorProvider<T>);
            var newLoc = (newLocation as IObservableLinkedListIteratorProvider<T>);
            // Swaps the values held by the two nodes rather than relinking the nodes, so each
            // provider keeps pointing at the same node and now reads the other item. Example: node
            // A holding "p" and node B holding "q" end up with A holding "q" and B holding "p".
            var temp = oldLoc.Iterator.Value;
            oldLoc.Iterator.Value = newLoc.Iterator.Value;
            newLoc.Iterator.Value = temp;
            CollectionChanged?.Invoke(this, new NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, newLocation, oldLocation));
        }
        /// <summary>
        /// Set the value of an item by reference.
        /// </summary>
        /// <Summary>Complexity: O(1)</Summary>
        public override void Set(INonIndexedCollectionIteratorProvider iteratorProvider, T value)
        {
            SetItem(iteratorProvider, value);
            // The previous value is captured before it is overwritten, so the Replace event can
            // report both the new and the old item.
            var x = (iteratorProvider as IObservableLinkedListIteratorProvider<T>).Iterator.Value;
            (iteratorProvider as IObservableLinkedListIteratorProvider<T>).Iterator.Value = value;
            CollectionChanged?.Invoke(this, new NotifyNonIndexedCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, x));
        }
        /// <summary>
        /// Get the value by reference.
        /// </summary>
        /// <Summary>Complexity: O(1)</Summary>
        public override T Get(INonIndexedCollectionIteratorProvider iteratorProvider)
        {
            // The provider must be an IObservableLinkedListIteratorProvider; the as cast yields
            // null for any other provider type.
            return (iteratorProvider as IObservableLinkedListIteratorProvider<T>).Iterator.Value;
        }

        public override bool Contains(T item)
        {
            return _underlyingList.Contains(item);
        }

        public override void CopyTo(T[] array, int arrayIndex)
        {
            _underlyingList.CopyTo(array, arrayIndex);
        }

        public override IEnumerator<T> GetEnumerator()
        {
            return _underlyingList.GetEnumerator();
        }
    }
}
