/*
 * Exposes a read-only bond strength value, as a double, to implementers.
 */
namespace Slide3
{

    public interface IBondStrength
    {
        double BondStrength { get; }
    }
}
