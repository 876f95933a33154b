/*
 * Exposes max_dt of a native SimulationParameters through its handle. Each get and set goes to the
 * native field, so anything sharing that object sees the change.
 */
using std;
using RF3PathTracing.RB;
using stdWrappers;
using msclr;

namespace RF3Engine.RB
{
    public class SimulationParameterWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.SimulationParametersHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        public unsafe double max_dt {
            get { return nativeType.op_MemberSelection()->max_dt; }
            set { nativeType.op_MemberSelection()->max_dt = value; }
        }
    }
}
