using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// The property of a slope limit of the jointed block model, read back under the "Slope
    /// Limit" label.
    /// </summary>
    public class GarveNixSlopeLimitData : SlopeLimitData
    {
    }
}
