/*
 * Exposes the fields of a native rigid-body path result as managed values. Scalars are read
 * directly through the handle's op_MemberSelection. The inertia tensor, start vectors and rotation
 * are copied out of native memory and built into the caller's geometry types by the geometry
 * factory.
 */
using System;

namespace RF3Engine
{
    public partial class RBPathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        /// <summary>
        /// Wraps a native rigid-body path result (its path is set apart); the wrapper owns it from
        /// now on.
        /// </summary>
        public unsafe RBPathResultWrapper(RBPathResult* nativeResult, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory)
            : base(_geomFactory)
        {
            // The handle is the only reference to the native record kept, and every getter reads
            // through it.
            nativeType = new stdWrappers.RBPathResultHandle(nativeResult);
        }

        public override unsafe int rock_id
        {
            get { return nativeType.op_MemberSelection()->rock_id; }
        }

        public unsafe double rock_mass
        {
            get { return nativeType.op_MemberSelection()->rock_mass; }
        }

        public unsafe double rock_volume
        {
            get { return nativeType.op_MemberSelection()->rock_volume; }
        }

        /// <summary>
        /// The rock's inertia tensor, row by row.
        /// </summary>
        public unsafe Matrix3x3Type rock_inertia
        {
            get
            {
                // The tensor is an inline array of nine doubles in file order; for example, i[3]
                // to i[5] make up the second row given to the builder.
                double* i = nativeType.op_MemberSelection()->rock_inertia;
                Matrix3x3Type ret = geomFactory.GenericMatrix3x3Builder(i[0], i[1], i[2], i[3], i[4], i[5], i[6], i[7], i[8]);
                // Keeps the wrapper, and so its handle, alive past the reads, so the finalizer
                // cannot free the record while i still points into it.
                GC.KeepAlive(this);
                return ret;
            }
        }

        /// <summary>
        /// The rock's position, velocity, angular velocity and rotation where the path starts.
        /// </summary>
        public unsafe Vector3DType start_rock_position
        {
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
                // The four doubles go to the factory in their stored order, index 0 first.
                double* nativeRotation = nativeType.op_MemberSelection()->start_rock_rotation;
                QuaternionType ret = geomFactory.GenericQuaternionBuilder(nativeRotation[0], nativeRotation[1], nativeRotation[2], nativeRotation[3]);
                GC.KeepAlive(this);
                return ret;
            }
        }

        /// <summary>
        /// Overrides the base gravity getter, and the rigid-body Serialize writes this value.
        /// </summary>
        public override unsafe double GetGravity() { return nativeType.op_MemberSelection()->gravity; }

        /// <summary>
        /// The results keep no material parameters of the path: null.
        /// </summary>
        public override PathMaterialParametersWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> GetMaterialParameters() { return null; }

        private unsafe Vector3DType BuildVector(DPoint3D* nativeVector)
        {
            DPoint3DValueWrapper value = new DPoint3DValueWrapper();
            // Copies the coordinates into a managed value before the KeepAlive, so the factory
            // call below reads no native memory.
            DPoint3DValueWrapper.fromNativeMarshalCopy(nativeVector, ref value);
            GC.KeepAlive(this);
            return geomFactory.GenericVector3DBuilder(value.x, value.y, value.z);
        }
    }
}
