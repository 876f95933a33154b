namespace LORRAVIA
{
    /// <summary>
    /// Marks a geometry node view (water tables, anisotropic surfaces) whose parent node is not to
    /// be treated as bare geometry: a parent with a child view of this kind is left out when the
    /// visibility of plain geometry is overridden.
    /// </summary>
    public interface IParentNodeViewBeHidden
    {
    }
}
