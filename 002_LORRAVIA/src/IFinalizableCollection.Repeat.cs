/*
 * Contract for a collection that raises CollectionFinalized.
 */
namespace LORRAVIA
{
    public interface IFinalizableCollection
    {
        event NotifyCollectionFinalized CollectionFinalized;
    }
}
