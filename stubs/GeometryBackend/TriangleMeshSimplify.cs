// Stand-in for TriangleMeshSimplify, the native triangle mesh decimation of the geometry backend
// (native library, not to be had): it takes a mesh and simplifies nothing; a simplification throws,
// which is how the native side reports a failure to the wrapper's callers.
using System;
using System.Collections.Generic;

namespace Geometry_Backend
{
    public class TriangleMeshSimplify
    {
        /// <summary>
        /// Vertex coordinates x, y and z each, three vertex indices a triangle.
        /// </summary>
        public TriangleMeshSimplify(IList<double> vertices, IList<int> triangles)
        {
        }

        /// <summary>
        /// Would decimate the mesh to about the target number of triangles by the scheme (0 by
        /// accuracy, 1 greedily) into the lists; not available, so it throws.
        /// </summary>
        public void Simplify(int scheme, double targetTriangleCount, List<double> vertices, List<int> triangles)
        {
            throw new NotSupportedException("The native mesh simplification is not available.");
        }
    }
}
