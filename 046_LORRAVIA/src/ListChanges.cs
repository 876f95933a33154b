using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Record of the additions to and removals from a list, in the order they were made: each
    /// entry is the item and the change (its index in the list and whether it was removed).
    /// </summary>
    public class ListChanges<T> : List<Tuple<T, ListChanges<T>.Change>>
    {
        /// <summary>
        /// One change of the list.
        /// </summary>
        public struct Change
        {
            public Change(int index, bool isRemoval)
            {
                Index = index;
                IsRemoval = isRemoval;
            }

            /// <summary>
            /// Index the item had (removal) or took (addition) in the list; -1 when it was not in it.
            /// </summary>
            public int Index { get; }

            public bool IsRemoval { get; }
        }

        /// <summary>
        /// Records that <paramref name="item"/> was added at <paramref name="index"/>.
        /// </summary>
        public void ChangeListWithAdd(T item, int index)
        {
            Add(Tuple.Create(item, new Change(index, false)));
        }

        /// <summary>
        /// Records that <paramref name="item"/> was removed from <paramref name="index"/>.
        /// </summary>
        public void ChangeListWithRemove(T item, int index)
        {
            Add(Tuple.Create(item, new Change(index, true)));
        }
    }
}
