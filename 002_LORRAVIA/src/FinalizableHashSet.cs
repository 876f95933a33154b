/*
 * HashSet that raises CollectionChanged for each element actually added or removed and for a clear
 * of a non-empty set, plus a CollectionFinalized event that fires only when FinalizeCollection is
 * called. The notifying members hide the base ones with new, so they run only when called through
 * this type. The range helpers loop over them, giving one event per changed element.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORRAVIA
{
    public class FinalizableHashSet<T> : HashSet<T>, IFinalizableCollection, INotifyCollectionChanged
    {
        public event NotifyCollectionFinalized CollectionFinalized;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public void FinalizeCollection() => CollectionFinalized?.Invoke(this);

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
        /// An empty set raises nothing; otherwise a single Reset follows the clear.
        /// </summary>
        protected new void Clear()
        {
            if (Count > 0)
            {
                base.Clear();
                NotifyCollectionChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// A duplicate returns false and raises no event; a new item raises Add without an index.
        /// </summary>
        public new bool Add(T item)
        {
            if (base.Add(item))
            {
                NotifyCollectionChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                return true;
            }
            return false;
        }

        public new bool Remove(T item)
        {
            if (base.Remove(item))
            {
                NotifyCollectionChange(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
                return true;
            }
            return false;
        }

        protected void NotifyCollectionChange(NotifyCollectionChangedEventArgs args)
        {
            if (args != null)
            {
                CollectionChanged?.Invoke(this, args);
            }
        }
    }
}
