namespace LORRAVIA
{
    /// <summary>
    /// Gets and Sets wether a Geometry is overlapping with its parent or adjacent geometry
    /// </summary>
    public interface IOverlapResolvableNode
    {
        /// <summary>
        /// Settable so that an overlap resolver can flag a node and clear the flag again.
        /// </summary>
        bool IsGeometryOverlapping { get; set; }
    }
}
