namespace GeneralLib.Collections
{
    /// <summary>
    /// A hash set that reports what its Add, AddRange, Remove and Clear change through
    /// CollectionChanged, so that views bound to a settings set follow it.
    /// </summary>
    public class ObservableHashSet<T> : EntityOperators.Map.LazyObservableHashSet<T>
    {
    }
}
