using LORRAVIA;

namespace DFN3DModel
{
    /// <summary>
    /// Geometry is refreshed before it is truncated.
    /// </summary>
    public interface IStochasticDFNModel
    {
        StochasticDFNType StochasticType { get; }
        void UpdateGeometry();
        void RefreshGeometry(); //Refreshes the list of truncated mesh locations in the observation region
        /// <summary>
        /// Run RefreshGeometry first, because truncation uses the refreshed locations.
        /// </summary>
        void TruncateGeometry(); //Truncates geometry after refreshing the geometry

    }
}
