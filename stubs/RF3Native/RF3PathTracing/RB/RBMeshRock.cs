// Stand-in for RF3PathTracing::RB::RBMeshRock, a rigid-body rock with a mesh shape (RF3 engine,
// native, not to be had): opaque.
namespace RF3PathTracing.RB
{
    public struct RBMeshRock
    {
        private long nativeType;
    }
}
