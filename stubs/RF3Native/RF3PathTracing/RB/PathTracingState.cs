// Stand-in for RF3PathTracing::RB::PathTracingState, the state of a rock at a path point (RF3
// engine, native, not to be had); the values are those of the managed PathTracingStateWrapper.
namespace RF3PathTracing.RB
{
    public enum PathTracingState
    {
        START = 0,
        END = 1,
        AIR = 2,
        CONTACT = 3,
        IMPACT = 4,
        BARRIER = 5,
        OUTOFBOUNDS = 6,
    }
}
