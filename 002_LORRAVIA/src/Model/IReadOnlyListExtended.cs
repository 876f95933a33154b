using System.Collections.Generic;

namespace LORRAVIA.Model
{
    /// <summary>
    /// A read-only list that can also give an item's position.
    /// </summary>
    public interface IReadOnlyListExtended<T> : IReadOnlyList<T>
    {
        int IndexOf(T item);
    }
}
