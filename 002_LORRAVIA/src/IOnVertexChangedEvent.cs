/*
 * Contract for handling collection-changed notifications about vertices.
 */
using System.Collections.Specialized;

namespace LORRAVIA
{
    public interface IOnVertexChangedEvent
    {
        void OnVerticesChanged(object sender, NotifyCollectionChangedEventArgs args);
    }
}
