// Stand-in for Milarex.Libraries.BindingSupport.ConcurrentHashSet<T> (licence vendor's binding
// library, not served by any registry): a thread-safe set of distinct items, kept as the keys of a
// ConcurrentDictionary; enumeration sees a moment-in-time view.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Milarex.Libraries.BindingSupport
{
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> _items = new ConcurrentDictionary<T, byte>();

        /// <summary>
        /// Adds the item; false when it was already in the set.
        /// </summary>
        public bool TryAdd(T item)
        {
            return _items.TryAdd(item, 0);
        }

        /// <summary>
        /// Removes the item; false when it was not in the set.
        /// </summary>
        public bool TryRemove(T item)
        {
            return _items.TryRemove(item, out _);
        }

        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// A copy of the items in the set at this moment, in no particular order.
        /// </summary>
        public List<T> ToList()
        {
            return new List<T>(_items.Keys);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
