// Stand-in for PolylineFillHole, the native filling of a closed polyline with a surface of the
// geometry backend (native library, not to be had): it takes the polyline and fills nothing; a
// filling reports failure.
using System.Collections.Generic;

namespace Geometry_Backend
{
    public class PolylineFillHole
    {
        /// <summary>
        /// The polyline's vertex coordinates, x, y and z each.
        /// </summary>
        public PolylineFillHole(IList<double> vertices)
        {
        }

        /// <summary>
        /// Would give the surface that fills the polyline in the lists; not available, so false.
        /// </summary>
        public bool FillHole(bool fairing, List<double> vertices, List<int> triangles)
        {
            return false;
        }
    }
}
