// Stand-in for TriangleMeshFillHoles, the native hole filling of a triangle mesh of the geometry
// backend (native library, not to be had): it takes a mesh and fills nothing; a filling reports
// failure.
using System.Collections.Generic;

namespace Geometry_Backend
{
    public class TriangleMeshFillHoles
    {
        /// <summary>
        /// Vertex coordinates x, y and z each, three vertex indices a triangle.
        /// </summary>
        public TriangleMeshFillHoles(IList<double> vertices, IList<int> triangles)
        {
        }

        /// <summary>
        /// Would fill the hole whose boundary holds the edge from (x0, y0, z0) to (x1, y1, z1) and
        /// give the mesh with it filled in the lists; not available, so false.
        /// </summary>
        public bool FillHoleAtEdge(bool fairing, int continuity, double x0, double y0, double z0,
            double x1, double y1, double z1, List<double> vertices, List<int> triangles)
        {
            return false;
        }
    }
}
