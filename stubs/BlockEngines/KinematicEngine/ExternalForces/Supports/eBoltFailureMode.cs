// Stand-in for KinematicEngine.ExternalForces.Supports.eBoltFailureMode (how a bolt fails, engine
// library not in this source).
namespace KinematicEngine.ExternalForces.Supports
{
    public enum eBoltFailureMode
    {
        None,
        Tensile,
        PullOut,
        Stripping
    }
}
