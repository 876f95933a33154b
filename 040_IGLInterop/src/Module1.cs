/// <summary>
/// The native functions of the IGL backend that the libigl wrappers (igl_interop.cs) call by the
/// names the native module gives them; each hands on to the backend (stubs/IGL).
/// </summary>
internal unsafe partial class Module1
{
    /// <summary>Constructs a FastWindingNumber in the storage given and returns it.</summary>
    internal static IGL_Backend.FastWindingNumber* adq(IGL_Backend.FastWindingNumber* p0)
    {
        return IGL_Backend.FastWindingNumber.Construct(p0);
    }

    /// <summary>Tears a FastWindingNumber down; its storage is freed by the caller.</summary>
    internal static void adr(IGL_Backend.FastWindingNumber* p0)
    {
        IGL_Backend.FastWindingNumber.Destruct(p0);
    }

    /// <summary>Hands the query buffer to a FastWindingNumber.</summary>
    internal static void adt(IGL_Backend.FastWindingNumber* p0, IGL_Backend.QueryData* p1)
    {
        IGL_Backend.FastWindingNumber.SetQueries(p0, p1);
    }

    /// <summary>Calculates the winding numbers at the queries; false when that failed.</summary>
    internal static bool adu(IGL_Backend.FastWindingNumber* p0)
    {
        return IGL_Backend.FastWindingNumber.Calculate(p0);
    }

    /// <summary>Constructs a LaplacianSmoothing in the storage given and returns it.</summary>
    internal static IGL_Backend.LaplacianSmoothing* adx(IGL_Backend.LaplacianSmoothing* p0)
    {
        return IGL_Backend.LaplacianSmoothing.Construct(p0);
    }

    /// <summary>Tears a LaplacianSmoothing down; its storage is freed by the caller.</summary>
    internal static void ady(IGL_Backend.LaplacianSmoothing* p0)
    {
        IGL_Backend.LaplacianSmoothing.Destruct(p0);
    }

    /// <summary>Forgets the mesh of a LaplacianSmoothing.</summary>
    internal static void aeb(IGL_Backend.LaplacianSmoothing* p0)
    {
        IGL_Backend.LaplacianSmoothing.Reset(p0);
    }

    /// <summary>Smooths the mesh at the rate for the iterations; false when that failed.</summary>
    internal static bool aec(IGL_Backend.LaplacianSmoothing* p0, double p1, int p2)
    {
        return IGL_Backend.LaplacianSmoothing.Smooth(p0, p1, p2);
    }

    /// <summary>Constructs a WindingNumber in the storage given and returns it.</summary>
    internal static IGL_Backend.WindingNumber* aei(IGL_Backend.WindingNumber* p0)
    {
        return IGL_Backend.WindingNumber.Construct(p0);
    }

    /// <summary>Forgets the mesh and queries of a WindingNumber.</summary>
    internal static void aej(IGL_Backend.WindingNumber* p0)
    {
        IGL_Backend.WindingNumber.Clear(p0);
    }

    /// <summary>
    /// The module's operator new, which the wrappers of 040, 043 and 045 allocate their native
    /// objects with: p0 zeroed bytes on the process heap, or null when none are left. Memory from
    /// here is released through delete.
    /// </summary>
    internal static void* @new(ulong p0)
    {
        try
        {
            void* block = (void*)System.Runtime.InteropServices.Marshal.AllocHGlobal((System.IntPtr)(long)p0);
            for (ulong i = 0; i < p0; i++)
            {
                ((byte*)block)[i] = 0;
            }
            return block;
        }
        catch (System.OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>
    /// The module's sized operator delete: frees a block that new gave (p1, its size, is not
    /// needed for that). Null is left as it is.
    /// </summary>
    internal static void delete(void* p0, ulong p1)
    {
        if (p0 != null)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)p0);
        }
    }
}
