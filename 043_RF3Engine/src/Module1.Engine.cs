/// <summary>
/// The native functions of the RF3 engine module that the engine wrappers call by the names the
/// native module gives them; each works on the native objects the wrappers hold (stubs/RF3Native).
/// </summary>
internal unsafe partial class Module1
{
    /// <summary>Constructs a rigid body in the storage given and returns it.</summary>
    internal static RigidBody* CloneRigidBody(RigidBody* p0)
    {
        return (RigidBody*)RF3PathTracing.RB.RigidBody.Construct((RF3PathTracing.RB.RigidBody*)p0);
    }

    /// <summary>The number of triangles of the mesh.</summary>
    internal static ulong GetMeshVertexCount(RF3Mesh* p0)
    {
        return p0->triangle_count;
    }

    /// <summary>The vertex index at corner p2 (0 to 2) of triangle p1 of the mesh.</summary>
    internal static ulong SetMeshRange(RF3Mesh* p0, ulong p1, ulong p2)
    {
        return (ulong)p0->triangles[3 * p1 + p2];
    }

    /// <summary>The density of a rigid-body rock: its mass over its volume.</summary>
    internal static double GetPathResultLength(RBPathResult* p0)
    {
        return p0->rock_mass / p0->rock_volume;
    }

    /// <summary>The radius of the sphere of the rigid-body rock's volume.</summary>
    internal static double GetPathResultCost(RBPathResult* p0)
    {
        return System.Math.Pow(3.0 * p0->rock_volume / (4.0 * System.Math.PI), 1.0 / 3.0);
    }

    /// <summary>Frees a buffer the marshalling gave out (on the process heap); null is left as it is.</summary>
    internal static void ReleaseHandle(void* p0)
    {
        if (p0 != null)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)p0);
        }
    }
}
