// Stand-in for the native output iterator the RF3 engine's rock seeders write start velocities
// to (native, not to be had): opaque.
namespace std
{
    public struct VelocityOutputIterator
    {
        private long nativeType;
    }
}
