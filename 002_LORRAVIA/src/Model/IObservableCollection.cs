namespace LORRAVIA.Model
{
    /// <summary>
    /// An editable collection manager that is also its own read-only observable view, so a class
    /// can hand the same collection out as IReadOnlyObservableCollection. Contains and IndexOf are
    /// redeclared with new so calls through this interface bind here, not to one of the inherited
    /// members.
    /// </summary>
    public interface IObservableCollection<T> : ICollectionManager<T>, IReadOnlyObservableCollection<T>
    {
        new bool Contains(T item);
        new int IndexOf(T item);
    }
}
