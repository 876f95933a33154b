/*
 * Copies three doubles between a native DPoint3D and a managed struct. C# lays structs out
 * sequentially by default, so x, y and z map in declaration order.
 */
using System;
using System.Runtime.InteropServices;

public struct DPoint3DValueWrapper
{
    public double x;
    public double y;
    public double z;

    public static unsafe void fromNativeMarshalCopy(DPoint3D* p, ref DPoint3DValueWrapper managed)
    {
        IntPtr ptr = (IntPtr)p;
        managed = (DPoint3DValueWrapper)Marshal.PtrToStructure(ptr, typeof(DPoint3DValueWrapper));
    }

    public static unsafe void fromManagedMarshalCopy(DPoint3D* p, ref DPoint3DValueWrapper managed)
    {
        IntPtr ptr = (IntPtr)p;
        Marshal.StructureToPtr<DPoint3DValueWrapper>(managed, ptr, false);
    }
}
