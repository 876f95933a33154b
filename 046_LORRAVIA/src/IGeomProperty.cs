namespace LORRAVIA
{
    /// <summary>
    /// Geometric measures of a node: its volume, surface area and extent, so nodes can be sorted
    /// by any of them.
    /// </summary>
    public interface IGeomProperty : IVolumeProperty, IAreaProperty, IExtentProperty
    {
    }
}
