namespace GarveNix
{
    /// <summary>
    /// The setup of a results chart, which a local evaluation context may carry.
    /// </summary>
    public class GarveNixChartSetupModel
    {
    }
}
