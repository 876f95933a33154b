/*
 * A list contract that redeclares Count and IndexOf with new, so calls made through this interface
 * resolve to a single member.
 */
using System.Collections.Generic;

namespace LORRAVIA.Model
{
    public interface ICollectionManager<T> : IList<T>, IReadOnlyListExtended<T>
    {
        new int Count { get; }
        new int IndexOf(T item);
    }
}
