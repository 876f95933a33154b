namespace Rocfall3
{
    /// <summary>
    /// A property whose statistics can be picked from a list of common (typical) values, offered
    /// through its "Common Types" link.
    /// </summary>
    public interface ICommonStatsValuesAvailable
    {
    }
}
