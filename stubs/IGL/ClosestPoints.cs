// Stand-in for ClosestPoints, the native closest point and signed distance queries of the IGL
// backend (native library, not to be had): it takes a mesh and computes nothing; each computation
// reports failure.
using System.Collections.Generic;

namespace IGL_Backend
{
    public class ClosestPoints
    {
        public void SetMesh(IList<double> vertices, IList<int> triangles)
        {
        }

        /// <summary>
        /// The signed distance of each query point (x, y, z each) to the mesh; not available, so
        /// false.
        /// </summary>
        public bool ComputeSignedDistance(IList<double> queries)
        {
            return false;
        }

        /// <summary>
        /// The mesh point and triangle closest to each query point; not available, so false.
        /// </summary>
        public bool ComputeClosestPoints(IList<double> queries)
        {
            return false;
        }

        /// <summary>
        /// Copies the distances of the last computation; there are none, so the array is left as
        /// it is.
        /// </summary>
        public void GetSignedDistance(double[] distances)
        {
        }

        public void GetClosestPoints(double[] points)
        {
        }

        public void GetTriangleIndex(int[] triangles)
        {
        }
    }
}
