// Stand-in for the mesh boolean module of the IGL backend (native library, not to be had): merging
// meshes into one whose intersections are resolved is not available, so a merge reports failure.
using System.Collections.Generic;

namespace IGL_Backend
{
    public static class MeshBoolean
    {
        /// <summary>
        /// Would merge the meshes, cutting them along their intersections, each face coloured with
        /// the position of the mesh it came from; not available, so null.
        /// </summary>
        public static ExactMesh Merge(IList<ExactMesh> meshes)
        {
            return null;
        }
    }
}
