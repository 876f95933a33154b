/*
 * Pairs a native RBMeshRock handle with a RigidBodyWrapper and exposes that wrapper read-only
 * through rb, which returns the same stored instance on every read.
 */
using std;
using RF3PathTracing.RB;

namespace RF3Engine.RB
{
    public class RBMeshRockWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.RBMeshRockHandle nativeType;
        RigidBodyWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> rbWrapper;

        public RigidBodyWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> rb
        {
            get { return rbWrapper; }
        }
    }
}
