// Stand-in for ShapeLib.SHPObject (outside library not served by any registry): one shape as
// SHPReadObject lays it out in unmanaged memory, with its vertex count and its x, y, z and m
// arrays of doubles.
using System;
using System.Runtime.InteropServices;

namespace MapTools
{
    public partial class ShapeLib
    {
        [StructLayout(LayoutKind.Sequential)]
        public class SHPObject
        {
            public int nVertices;
            public IntPtr padfX;
            public IntPtr padfY;
            public IntPtr padfZ;
            public IntPtr padfM;
        }
    }
}
