using std;
using System.Collections.Generic;

namespace RF3Engine
{
    /// <summary>
    /// This class is the wrapper for RF3Engine::InterpolatedPath native class.
    /// </summary>
    public class InterpolatedPathWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.InterpolatedPathHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        /// <summary>
        /// The barrier impacts along the path, by the UID of the barrier met.
        /// </summary>
        public Dictionary<string, List<BarrierImpactDataWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>>> barrier_id_str_to_events_map;

        /// <summary>
        /// Wraps a native path, with no points or barrier impacts yet; the wrapper owns it from now on.
        /// </summary>
        public unsafe InterpolatedPathWrapper(InterpolatedPath* nativePath, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory)
        {
            nativeType = new stdWrappers.InterpolatedPathHandle(nativePath);
            geomFactory = _geomFactory;
            _pathPoints = new List<PathPointWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>>();
            barrier_id_str_to_events_map = new Dictionary<string, List<BarrierImpactDataWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>>>();
        }

        /// <summary>
        /// Public field that can be replaced freely; pathPoints returns whatever list it holds.
        /// </summary>
        public List<PathPointWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>> _pathPoints;

        /// <summary>
        /// Casts between the wrapper and native end-reason enums, which must share values.
        /// </summary>
        public unsafe PathEndReasonWrapper end_reason
        {
            get { return (PathEndReasonWrapper)nativeType.op_MemberSelection()->end_reason; }
            set { nativeType.op_MemberSelection()->end_reason = (RF3Engine.PathEndReason)value; }
        }

        public List<PathPointWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>> pathPoints
        {
            get { return _pathPoints; }
        }
    }
}
