namespace LORRAVIA
{
    /// <summary>
    /// A view model that shows a geometry node, or a part of one.
    /// </summary>
    public interface IGeometryNodeViewModel
    {
        /// <summary>
        /// The geometry node shown.
        /// </summary>
        GeometryNode GeometryNode { get; }
    }
}
