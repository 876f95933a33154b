using System.Collections.ObjectModel;

namespace LORRAVIA.Model
{
    /// <summary>
    /// An ObservableCollection handed out as a collection manager: edited through IList and
    /// watched through CollectionChanged by the holders of its read-only view.
    /// </summary>
    public class TreeObservableCollectionManager<T> : ObservableCollection<T>, IObservableCollection<T>
    {
    }
}
