/*
 * A vertex-change handler with the standard collection-change signature, and a point read through
 * getX and getY.
 */
using System.Collections.Specialized;

namespace LORRAVIA
{
    public interface IOnVertexChangedEvent
    {
        void OnVerticesChanged(object sender, NotifyCollectionChangedEventArgs args);
    }

    public interface ISamplePoint
    {
        double getX();
        double getY();
    }
}
