using std;

namespace RF3Engine
{
    public class PathPointWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.PathPointHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        /// <summary>
        /// Casts between the wrapper enum and the native enum, so both must keep the same
        /// underlying values.
        /// </summary>
        public unsafe PathTracingStateWrapper state
        {
            get { return (PathTracingStateWrapper)nativeType.op_MemberSelection()->state; }
            set { nativeType.op_MemberSelection()->state = (RF3PathTracing.RB.PathTracingState)value; }
        }

        /// <summary>
        /// The setter discards the value; rotation cannot be set through this property.
        /// </summary>
        public QuaternionType q
        {
            set{
            }
        }
    }
}
