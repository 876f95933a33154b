// Stand-in for CGALInterop.Interop (native geometry wrapper, not in this source): the calls into
// the native library. The library is not here, so its operations do nothing.
using System.Collections.Generic;

namespace CGALInterop
{
    public static class Interop
    {
        /// <summary>
        /// Stand-in: the native alpha wrap is not available, so <paramref name="result"/> is left
        /// as it was given (a new mesh stays without vertices and triangles, which callers skip).
        /// </summary>
        public static void ShrinkWrap(List<Point3D> points, Mesh mesh, List<Segment3D> segments,
            double alpha, double offset, Mesh result)
        {
        }
    }
}
