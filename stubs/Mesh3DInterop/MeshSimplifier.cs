// Stand-in for Mesh3DInterop.MeshSimplifier (native mesh simplifier wrapper, not in this source):
// the native simplifier is not here, so meshes stay as they are.
using System.Collections.Generic;

namespace Mesh3DInterop
{
    public class MeshSimplifier
    {
        /// <summary>
        /// Simplifies in place a mesh given as flat x, y, z triples and flat triangle indices, down
        /// to at most <paramref name="maxTriangles"/> triangles. Stand-in: the lists are left as
        /// they are.
        /// </summary>
        public void DoWork(List<double> vertices, List<int> indices, int maxTriangles)
        {
        }
    }
}
