using std;
using System;

namespace RF3Engine
{
    public class PathPointWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.PathPointHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        /// <summary>
        /// Wraps a native path point; the wrapper owns it from now on.
        /// </summary>
        public unsafe PathPointWrapper(PathPoint* nativePoint, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory)
        {
            nativeType = new stdWrappers.PathPointHandle(nativePoint);
            geomFactory = _geomFactory;
        }

        /// <summary>
        /// The time of the point since the rock set off.
        /// </summary>
        public unsafe double time
        {
            get { return nativeType.op_MemberSelection()->time; }
        }

        /// <summary>
        /// The rock's position, velocity and angular velocity at the point, read from the native
        /// point on each call.
        /// </summary>
        public unsafe Vector3DType x
        {
            get { return BuildVector(&nativeType.op_MemberSelection()->x); }
        }

        public unsafe Vector3DType v
        {
            get { return BuildVector(&nativeType.op_MemberSelection()->v); }
        }

        public unsafe Vector3DType w
        {
            get { return BuildVector(&nativeType.op_MemberSelection()->w); }
        }

        private unsafe Vector3DType BuildVector(DPoint3D* nativeVector)
        {
            DPoint3DValueWrapper value = new DPoint3DValueWrapper();
            DPoint3DValueWrapper.fromNativeMarshalCopy(nativeVector, ref value);
            GC.KeepAlive(this);
            return geomFactory.GenericVector3DBuilder(value.x, value.y, value.z);
        }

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
        /// The rock's rotation at the point. The setter discards the value; rotation cannot be set
        /// through this property.
        /// </summary>
        public unsafe QuaternionType q
        {
            get {
                double* nativeRotation = nativeType.op_MemberSelection()->q;
                QuaternionType ret = geomFactory.GenericQuaternionBuilder(nativeRotation[0], nativeRotation[1], nativeRotation[2], nativeRotation[3]);
                GC.KeepAlive(this);
                return ret;
            }
            set{
            }
        }
    }
}
