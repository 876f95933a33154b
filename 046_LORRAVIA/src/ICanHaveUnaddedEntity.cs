namespace LORRAVIA
{
    /// <summary>
    /// Marks a query node whose entity may exist before it is added to the viewport.
    /// </summary>
    public interface ICanHaveUnaddedEntity
    {
    }
}
