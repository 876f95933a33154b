/*
 * Exposes a read-only friction angle, as a double, to implementing types.
 */
namespace Slide3
{
    public interface IFrictionAngle
    {
        double FrictionAngle { get; }
    }
}
