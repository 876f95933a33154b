/*
 * Implements the start-state getters of PathResultWrapper for the LM result. Each getter returns a
 * stored field directly, without calling into native code.
 */
namespace RF3Engine
{
    public partial class LMPathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : PathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.LMPathResultHandle nativeType;

        public override double GetGravity() { return gravity; }

        public override Vector3DType GetStartPosition() { return start_rock_position; }

        public override Vector3DType GetStartVelocity() { return start_rock_velocity; }

        public override Vector3DType GetStartOmega() { return start_rock_omega; }

        public override QuaternionType GetStartRotation() { return start_rock_rotation; }
    }
}
