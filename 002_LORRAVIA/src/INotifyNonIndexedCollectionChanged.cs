/*
 * Change event for collections without indices; handlers receive the sender and
 * NonIndexedCollectionChangedEventArgs.
 */
namespace LORRAVIA
{
    public delegate void NotifyNonIndexedCollectionChangedEventHandler(object sender, NonIndexedCollectionChangedEventArgs args);
    public interface INotifyNonIndexedCollectionChanged
    {
        event NotifyNonIndexedCollectionChangedEventHandler CollectionChanged;
    }
}
