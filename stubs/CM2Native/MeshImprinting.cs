// Stand-in for MeshImprinting, the native CM2 imprinter behind MeshImprintingInterop (native
// meshing kernel, not to be had): it imprints nothing; the mesh it is given stays as it is and no
// triangle map comes out.
using System.Collections.Generic;

namespace CM2Native
{
    public class MeshImprinting
    {
        /// <summary>
        /// Would cut the cutter into the mesh, updating the mesh's coordinates and indices in place
        /// and filling newToOld with the mesh triangle each new triangle came from. The native
        /// imprinter is not available: nothing changes and false is returned.
        /// </summary>
        public bool Imprint(List<double> vertices, List<int> triangles, IList<double> cutterVertices,
            IList<int> cutterTriangles, List<int> newToOld)
        {
            return false;
        }
    }
}
