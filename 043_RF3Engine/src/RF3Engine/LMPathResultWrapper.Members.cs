/*
 * Exposes the fields of a native lumped-mass path result as managed values. Every getter reaches
 * the native record through the handle's op_MemberSelection. The vector and rotation getters copy
 * the numbers out and give them to the geometry factory, which builds the caller's own geometry
 * types.
 */
using System;

namespace RF3Engine
{
    public partial class LMPathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        /// <summary>
        /// Wraps a native lumped-mass path result (its path is set apart); the wrapper owns it from
        /// now on.
        /// </summary>
        public unsafe LMPathResultWrapper(LMPathResult* nativeResult, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory)
            : base(_geomFactory)
        {
            // The handle is the only reference to the native record kept, and every getter below
            // reads through it.
            nativeType = new stdWrappers.LMPathResultHandle(nativeResult);
        }

        public override unsafe int rock_id
        {
            get { return nativeType.op_MemberSelection()->rock_id; }
        }

        /// <summary>
        /// The rock's moment of inertia.
        /// </summary>
        public unsafe double rock_inertia
        {
            get { return nativeType.op_MemberSelection()->rock_inertia; }
        }

        public unsafe double gravity
        {
            get { return nativeType.op_MemberSelection()->gravity; }
        }

        /// <summary>
        /// The rock's position, velocity, angular velocity and rotation where the path starts.
        /// </summary>
        public unsafe Vector3DType start_rock_position
        {
            // The address of the embedded field is passed, so BuildVector reads straight from
            // native memory.
            get { return BuildVector(&nativeType.op_MemberSelection()->start_rock_position); }
        }

        public unsafe Vector3DType start_rock_velocity
        {
            get { return BuildVector(&nativeType.op_MemberSelection()->start_rock_velocity); }
        }

        public unsafe Vector3DType start_rock_omega
        {
            get { return BuildVector(&nativeType.op_MemberSelection()->start_rock_omega); }
        }

        public unsafe QuaternionType start_rock_rotation
        {
            get
            {
                // The rotation is an inline array of four doubles, and the pointer stays valid
                // only while this wrapper, and so its handle, is alive.
                double* nativeRotation = nativeType.op_MemberSelection()->start_rock_rotation;
                QuaternionType ret = geomFactory.GenericQuaternionBuilder(nativeRotation[0], nativeRotation[1], nativeRotation[2], nativeRotation[3]);
                // Keeps this wrapper reachable until the native reads are done, so the handle's
                // finalizer cannot free the record in the middle of them.
                GC.KeepAlive(this);
                return ret;
            }
        }

        public override unsafe double GetMass() { return nativeType.op_MemberSelection()->mass; }

        public override unsafe double GetDensity() { return nativeType.op_MemberSelection()->density; }

        /// <summary>
        /// The results keep no material parameters of the path: null.
        /// </summary>
        public override PathMaterialParametersWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> GetMaterialParameters() { return null; }

        private unsafe Vector3DType BuildVector(DPoint3D* nativeVector)
        {
            DPoint3DValueWrapper value = new DPoint3DValueWrapper();
            // The three coordinates are copied into a managed value first, so the factory call
            // below no longer touches native memory.
            DPoint3DValueWrapper.fromNativeMarshalCopy(nativeVector, ref value);
            GC.KeepAlive(this);
            return geomFactory.GenericVector3DBuilder(value.x, value.y, value.z);
        }
    }
}
