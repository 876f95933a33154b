namespace LORRAVIA
{
    /// <summary>
    /// Marks a geometry node that cannot be used further, as the input of another operation.
    /// </summary>
    public interface IUnusableGeometryNode
    {
    }
}
