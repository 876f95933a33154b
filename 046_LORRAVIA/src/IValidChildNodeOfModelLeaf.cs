namespace LORRAVIA
{
    /// <summary>
    /// Marks a node that may hang under a model leaf without taking away its leaf status
    /// (property applicators, sections).
    /// </summary>
    public interface IValidChildNodeOfModelLeaf
    {
    }
}
