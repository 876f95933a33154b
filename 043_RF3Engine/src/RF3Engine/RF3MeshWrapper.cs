/*
 * Builds a fresh managed list of triangles from a native mesh on every read of triangles, calling
 * the geometry factory's triangle builder once per entry.
 */
using std;
using System;
using System.Collections.Generic;

namespace RF3Engine
{
    public class RF3MeshWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        stdWrappers.MeshHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        public unsafe List<TriangleType> triangles
        {
            get
            {
                List<TriangleType> result = new List<TriangleType>();
                // The count is fetched again on each pass, so the loop follows the native value if
                // it changes during the build.
                for (ulong i = 0; i < Module1.GetMeshVertexCount(nativeType.op_MemberSelection()); i++)
                {
                    GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>.BuildTriangle builder = geomFactory.GenericTriangleBuilder;
                    // Values are read for positions 2, 1 and 0 and cast from ulong to int. For
                    // entry i = 0, the builder receives the values at (0,0), (0,1) and (0,2) as
                    // v0, v1 and v2.
                    int v2 = (int)Module1.SetMeshRange(nativeType.op_MemberSelection(), i, 2);
                    int v1 = (int)Module1.SetMeshRange(nativeType.op_MemberSelection(), i, 1);
                    int v0 = (int)Module1.SetMeshRange(nativeType.op_MemberSelection(), i, 0);
                    result.Add(builder(v0, v1, v2));
                }
                GC.KeepAlive(this);
                return result;
            }
        }
    }
}
