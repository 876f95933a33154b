// Stand-in for devDept.Eyeshot.Entities.sweepMethodType (outside library not served by any registry): how the
// profile's frame is carried along the rail of a sweep (the names the suite spells differently are kept apart).
namespace devDept.Eyeshot.Entities
{
    public enum sweepMethodType
    {
        Stationary,
        Corrected,
        RotationMinimizing,
        RotationMinimizingFrame,
        RotationMinimizingFrames,
        RMF,
        Rmf
    }
}
