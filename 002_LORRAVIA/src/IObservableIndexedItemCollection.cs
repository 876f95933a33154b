using System.Collections;
using System.Collections.Specialized;

namespace LORRAVIA
{
    /// <summary>
    /// The collection an ObservableIndexedItem belongs to: the item looks itself up in it to know
    /// its index and follows its changes to announce when that index moves.
    /// </summary>
    public interface IObservableIndexedItemCollection : IList, INotifyCollectionChanged
    {
    }
}
