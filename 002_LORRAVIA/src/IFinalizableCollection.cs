/*
 * Exposes an event whose handlers receive only the sender collection.
 */
namespace LORRAVIA
{
    public interface IFinalizableCollection
    {
        event NotifyCollectionFinalized CollectionFinalized;
    }
}
