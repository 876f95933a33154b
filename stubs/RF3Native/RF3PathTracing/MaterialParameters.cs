// Stand-in for RF3PathTracing::MaterialParameters, the material parameters a rock path was traced
// with (RF3 engine, native, not to be had): opaque.
namespace RF3PathTracing
{
    public struct MaterialParameters
    {
        private long nativeType;
    }
}
