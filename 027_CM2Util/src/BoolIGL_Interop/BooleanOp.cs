using System.Collections.Generic;
using System.Linq;

namespace BoolIGL_Interop
{
    /// <summary>
    /// Mesh booleans of the native boolean module.
    /// </summary>
    public static class BooleanOp
    {
        /// <summary>
        /// Merges the meshes into one, cut along their intersections; each face is coloured with
        /// the position of the mesh it came from. When the module fails the result is an empty
        /// mesh.
        /// </summary>
        public static ExactMesh Merge(List<ExactMesh> meshes)
        {
            var merged = meshes == null ? null
                : IGL_Backend.MeshBoolean.Merge(meshes.Where(m => m?.Native != null).Select(m => m.Native).ToList());
            return new ExactMesh(merged ?? new IGL_Backend.ExactMesh(null, null));
        }
    }
}
