// Stand-in for RF3PathTracing::RB::RBRockPathInput, the input of one rigid-body rock path (RF3
// engine, native, not to be had): opaque.
namespace RF3PathTracing.RB
{
    public struct RBRockPathInput
    {
        private long nativeType;
    }
}
