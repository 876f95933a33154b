namespace LORRAVIA
{
    /// <summary>
    /// Marker for the node and node-view classes that can be tagged; it has no members.
    /// </summary>
    public interface ITaggable
    {
    }
}
