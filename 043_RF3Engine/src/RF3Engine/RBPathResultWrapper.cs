/*
 * Implements the PathResultWrapper getters for an RB result. Mass and start state come from stored
 * fields, while rock_radius and GetDensity each call into Module1 with the native result pointer.
 */
using std;
using System;


namespace RF3Engine
{
    public partial class RBPathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : PathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.RBPathResultHandle nativeType;

        public unsafe double rock_radius
        {
            get
            {
                double ret = Module1.GetPathResultCost(nativeType.op_MemberSelection());
                // Keeps this wrapper, and with it the handle, reachable until the native call has
                // returned.
                GC.KeepAlive(this);
                return ret;
            }
        }

        public override double GetMass() { return rock_mass; }

        public override unsafe double GetDensity()
        {
            // The value is whatever Module1.GetPathResultLength returns for the native result.
            double ret = Module1.GetPathResultLength(nativeType.op_MemberSelection());
            GC.KeepAlive(this);
            return ret;
        }

        public override Vector3DType GetStartPosition() { return start_rock_position; }

        public override Vector3DType GetStartVelocity() { return start_rock_velocity; }

        public override Vector3DType GetStartOmega() { return start_rock_omega; }

        public override QuaternionType GetStartRotation() { return start_rock_rotation; }
    }
}
