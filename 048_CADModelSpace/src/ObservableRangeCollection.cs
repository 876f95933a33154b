using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace CADModelSpace
{
    /// <summary>
    /// An observable collection that adds and removes many items with one change notification
    /// (a reset), so a bound tree or list rebuilds once instead of once per item.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds the items to the end of the collection.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            var items = collection.ToList();
            if (items.Count == 0)
                return;

            CheckReentrancy();
            foreach (var item in items)
                Items.Add(item);
            OnRangeChanged();
        }

        /// <summary>
        /// Removes the first occurrence of each of the items; items not in the collection are skipped.
        /// </summary>
        public void RemoveRange(IEnumerable<T> collection)
        {
            var items = collection.ToList();
            if (items.Count == 0)
                return;

            CheckReentrancy();
            bool removed = false;
            foreach (var item in items)
                removed |= Items.Remove(item);
            if (removed)
                OnRangeChanged();
        }

        private void OnRangeChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
