namespace RS3
{
    /// <summary>
    /// Marks a project that keeps the data of the design tools it opens (the tunnel designs and
    /// the DFN sets) in libraries of its own.
    /// </summary>
    public interface IToolDataHolder
    {
    }
}
