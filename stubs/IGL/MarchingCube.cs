// Stand-in for MarchingCube, the native marching cubes reconstruction of the IGL backend (native
// library, not to be had): it takes a mesh and reconstructs nothing; a run reports failure and
// gives no mesh.
using System.Collections.Generic;

namespace IGL_Backend
{
    public class MarchingCube
    {
        public void SetMesh(IList<int> triangles, IList<double> vertices)
        {
        }

        /// <summary>
        /// Would rebuild the mesh as a watertight surface on a grid of the given partitions per
        /// axis; not available, so false.
        /// </summary>
        public bool Process(int partition)
        {
            return false;
        }

        /// <summary>
        /// The triangles of the rebuilt mesh; there is none, so 0.
        /// </summary>
        public int NumTriangles()
        {
            return 0;
        }

        public int NumVertices()
        {
            return 0;
        }

        /// <summary>
        /// Copies the rebuilt mesh (three indices a triangle, three coordinates a vertex); there
        /// is none, so the arrays are left as they are.
        /// </summary>
        public void GetMesh(int[] triangles, double[] vertices)
        {
        }
    }
}
