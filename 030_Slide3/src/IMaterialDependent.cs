/*
 * Exposes a read-only flag saying whether an implementer is material dependent.
 */
namespace Slide3
{
    public interface IMaterialDependent
    {
        bool MaterialDependent { get; }
    }
}
