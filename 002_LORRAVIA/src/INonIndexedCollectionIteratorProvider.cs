namespace LORRAVIA
{
    /// <summary>
    /// A position in a collection without indices. Each collection casts it to its own provider
    /// type, e.g. IObservableLinkedListIteratorProvider&lt;T&gt; for a linked-list node.
    /// </summary>
    public interface INonIndexedCollectionIteratorProvider
    {
    }
}
