/*
 * Wraps a struct in a class, so instances compare by reference.
 */
namespace LORRAVIA
{
    public class RefItem<TItem> where TItem : struct
    {
        public TItem Item { get; private set; }
        public RefItem(TItem item)
        {
            this.Item = item;
        }
    }
}
