// Stand-in for RF3Engine::PathEndReason, why the RF3 engine ended a rock path (native, not to be
// had); the values are those of the managed PathEndReasonWrapper.
namespace RF3Engine
{
    public enum PathEndReason
    {
        stopped = 0,
        edgeModel = 1,
        timeLimitReached = 2,
        error = 3,
        barrier = 4,
    }
}
