using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// A graphable whose samples are drawn joined in order, as one polyline, rather than as
    /// separate points (the SRF against displacement curve of a strength reduction analysis).
    /// </summary>
    public interface IGraphablePolyline : IGraphable
    {
    }
}
