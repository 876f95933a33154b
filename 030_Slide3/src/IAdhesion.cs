/*
 * Exposes a read-only adhesion value, as a double, to implementing types.
 */
namespace Slide3
{
    public interface IAdhesion
    {
        double Adhesion { get; }
    }
}
