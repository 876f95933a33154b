/*
 * Holds a native RBRockPathInput handle beside managed wrappers for its rock and its simulation
 * parameters. Two read-only properties return those stored instances rather than building new
 * ones.
 */
using std;
using RF3PathTracing.RB;
using stdWrappers;

namespace RF3Engine.RB
{
    public class RBRockPathInputWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.RBRockPathInputHandle nativeType;
        SimulationParameterWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> simulationParametersWrapper;
        RBMeshRockWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> rbRockWrapper;
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;
        
        /// <summary>
        /// There is no setter, so the rock wrapper can only be replaced from inside this class.
        /// </summary>
        public RBMeshRockWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> rock
        {
            get { return rbRockWrapper; }
        }

        public SimulationParameterWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> simulation_parameters
        {
            get { return simulationParametersWrapper; }
        }
    }
}
