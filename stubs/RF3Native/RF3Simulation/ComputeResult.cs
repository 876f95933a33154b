// Stand-in for RF3Simulation::ComputeResult, the result of an RF3 engine run (native, not to be
// had): opaque.
namespace RF3Simulation
{
    public struct ComputeResult
    {
        private long nativeType;
    }
}
