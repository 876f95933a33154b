/*
 * Event data pairing an MSAction with an untyped snapshot of selected items.
 */
using System.Collections;
using System.Collections.Generic;

namespace TDModelSpace2D
{
    public class SelectedItemsArgs
    {
        #region Constructors and Destructors

        public SelectedItemsArgs(MSAction a)
        {
            Action = a;
            Items = new List<object>();
        }

        /// <summary>
        /// Copies each element of a non-generic IList into a new list; a null or non-list argument
        /// keeps the empty list.
        /// </summary>
        public SelectedItemsArgs(MSAction a, object iList) : this(a)
        {
            if (!(iList is IList l))
                return;

            Items = new List<object>(l.Count);
            foreach (var o in l)
                Items.Add(o);
        }

        #endregion

        public MSAction Action { get; set; }

        /// <summary>
        /// Get-only, yet reassigned in the second constructor, which is allowed there.
        /// </summary>
        public IList<object> Items { get; }
    }
}
