namespace LORRAVIA
{
    /// <summary>
    /// Marks a primitive geometry node that is not plain model geometry (section planes, point
    /// sets, terrain models), so the graph leaves it out where it gathers the primitives.
    /// </summary>
    public interface ISpecialPrimitiveGeomNode
    {
    }
}
