/*
 * Exposes a PreviewCollectionChanged event that uses the standard collection-changed handler.
 */
using System.Collections.Specialized;

namespace LORRAVIA
{
    public interface INotifyPreviewCollectionChanged
    {
        event NotifyCollectionChangedEventHandler PreviewCollectionChanged;
    }
}
