/*
 * Copies three doubles between a native DPoint3D and this class, which has sequential layout, by
 * marshaling in either direction.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public class DPoint3DRefWrapper
{
    public double x;
    public double y;
    public double z;

    public static unsafe void fromNativeMarshalCopy(DPoint3D* p, ref DPoint3DRefWrapper managed)
    {
        IntPtr ptr = (IntPtr)p;
        // Replaces the caller's reference with a newly created object, so other references to the
        // previous object keep their old values.
        managed = (DPoint3DRefWrapper)Marshal.PtrToStructure(ptr, typeof(DPoint3DRefWrapper));
    }

    public static unsafe void fromManagedMarshalCopy(DPoint3D* p, ref DPoint3DRefWrapper managed)
    {
        IntPtr ptr = (IntPtr)p;
        Marshal.StructureToPtr<DPoint3DRefWrapper>(managed, ptr, false);
    }

    public DPoint3DRefWrapper()
    {
    }
}
