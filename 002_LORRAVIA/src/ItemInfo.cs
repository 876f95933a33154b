/*
 * Pairs an item with its index in a single mutable value struct.
 */
namespace LORRAVIA
{
    public struct ItemInfo<T>
    {
        public T Item;
        public int Index;
    }
}
