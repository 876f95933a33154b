namespace JointBlock_Model.Model
{
    /// <summary>
    /// Marks a node holding joints trimmed to the external: it is removed when the external
    /// changes.
    /// </summary>
    public interface IJointsTrimmedNodeInterface
    {
    }
}
