using RF3PathTracing.RB;
using std;

namespace RF3Engine {
    public class BarrierImpactDataWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> {
        stdWrappers.BarrierImpactDataHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        /// <summary>
        /// Writes go straight to the native record; the value is not range-checked against the
        /// path's point count.
        /// </summary>
        public unsafe ulong path_point_index {
            get { return nativeType.op_MemberSelection()->path_point_index; }
            set { nativeType.op_MemberSelection()->path_point_index = value; }
        }
    }
}
