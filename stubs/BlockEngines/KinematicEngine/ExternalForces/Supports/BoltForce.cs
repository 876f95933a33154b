// Stand-in for KinematicEngine.ExternalForces.Supports.BoltForce (the force a bolt puts on a block
// and how it fails, engine library not in this source).
using devDept.Geometry;

namespace KinematicEngine.ExternalForces.Supports
{
    public class BoltForce
    {
        public eBoltFailureMode failureMode;
        public Vector3D failureForce;

        public BoltForce(Vector3D failureForce, eBoltFailureMode failureMode)
        {
            this.failureForce = failureForce;
            this.failureMode = failureMode;
        }
    }
}
