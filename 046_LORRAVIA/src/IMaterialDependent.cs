/*
 * Exposes a single read-only flag, MaterialDependent, with no setter.
 */
using UnitParsingConverter;

namespace LORRAVIA
{
    public interface IMaterialDependent
    {
        bool MaterialDependent { get; }
    }
}
