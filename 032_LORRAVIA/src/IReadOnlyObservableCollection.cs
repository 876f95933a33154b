using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORRAVIA
{
    /// <summary>
    /// Read-only view of an ordered collection that raises CollectionChanged; callers can count,
    /// index and search it but not change it.
    /// </summary>
    public interface IReadOnlyObservableCollection<T> : IReadOnlyList<T>, INotifyCollectionChanged
    {
        bool Contains(T item);
        int IndexOf(T item);
    }
}
