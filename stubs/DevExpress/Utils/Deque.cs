// Stand-in for DevExpress.Utils.Deque<T> (outside library not served by any registry):
// a sequence that grows at both ends; it enumerates from front to back.
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.Utils
{
    public class Deque<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> _items = new LinkedList<T>();

        public void PushBack(T item)
        {
            _items.AddLast(item);
        }

        public void PushFront(T item)
        {
            _items.AddFirst(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
