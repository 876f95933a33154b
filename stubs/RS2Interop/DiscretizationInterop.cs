// Stand-in for RS2Interop.DiscretizationInterop (the 2D program's polygon discretisation, native
// wrapper not in this source). The native library is not here, so the boundaries are left as given.
using System;
using System.Collections.Generic;
using System.Windows;

namespace RS2Interop
{
    public class DiscretizationInterop : IDisposable
    {
        /// <summary>
        /// Stand-in: the boundaries are not subdivided; they stay as passed in.
        /// </summary>
        public void DiscretizePolygonUniformly(ref List<Point> externalBoundary, ref List<List<Point>> interiorBoundaries, int minSegmentsPerEdge, int maxSegments)
        {
        }

        public void Dispose()
        {
        }
    }
}
