/*
 * Exposes a native RigidBody through a handle. mass reads and writes the native field directly,
 * and the constructor builds the native object itself, freeing the raw allocation if building
 * throws.
 */
using std;
using System;
using RF3PathTracing.RB;
using stdWrappers;
using msclr;

namespace RF3Engine.RB
{
    public class RigidBodyWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.RigidBodyHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        public unsafe double mass
        {
            get { return nativeType.op_MemberSelection()->mass; }
            set { nativeType.op_MemberSelection()->mass = value; }
        }

        public QuaternionType q
        {
            set
            {
                double q1;
                double q2;
                double q3;
                double q0;
                geomFactory.GenericQuaternionDataExtracter(ref value, out q0, out q1, out q2, out q3);
            }
        }

        unsafe public RigidBodyWrapper(GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory) {
            this.geomFactory = geomFactory;
            // Allocates 608 raw bytes through Module1.@new; the finally block passes the same size
            // to Module1.delete.
            RigidBody* val = ((RigidBody*)(Module1.@new(((ulong)(608)))));
            bool alloc_succeeded_do_operations_at_end = false;
            RigidBody* in_place_new_ptr;
            try {
                if ((val != null)) {
                    in_place_new_ptr = Module1.CloneRigidBody(val);
                }
                else {
                    // A null allocation leaves a null pointer, and the handle then wraps it as it
                    // is.
                    in_place_new_ptr = null;
                }
                // This line is reached only if nothing above threw. Otherwise the flag stays
                // false, and the finally block frees val before the exception propagates.
                alloc_succeeded_do_operations_at_end = true;
            }
            finally
             {
                if ((alloc_succeeded_do_operations_at_end == false)) {
                    Module1.delete(((void*)(val)), ((ulong)(608)));
                }
            }
            nativeType = new stdWrappers.RigidBodyHandle(in_place_new_ptr);
            GC.KeepAlive(this);
        }
    }
}
