/*
 * Wraps a native barrier impact in a handle and exposes its path_point_index, carrying the
 * geometry factory along for callers.
 */
using RF3PathTracing.RB;
using std;

namespace RF3Engine {
    public class BarrierImpactDataWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> {
        stdWrappers.BarrierImpactDataHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        /// <summary>
        /// Wraps a native barrier impact; the wrapper owns it from now on.
        /// </summary>
        public unsafe BarrierImpactDataWrapper(BarrierImpactData* nativeImpact, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory) {
            nativeType = new stdWrappers.BarrierImpactDataHandle(nativeImpact);
            geomFactory = _geomFactory;
        }

        public unsafe ulong path_point_index {
            // Each get and set goes straight to the native field through the handle, so nothing is
            // cached on the managed side.
            get { return nativeType.op_MemberSelection()->path_point_index; }
            set { nativeType.op_MemberSelection()->path_point_index = value; }
        }
    }
}
