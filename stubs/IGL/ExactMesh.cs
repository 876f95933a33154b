// Stand-in for ExactMesh, the exact-arithmetic triangle mesh of the IGL backend's boolean module
// (native library, not to be had): it keeps the vertices (x, y, z each), the faces (three vertex
// indices each) and the face colours it is given.
using System.Collections.Generic;
using System.Linq;

namespace IGL_Backend
{
    public class ExactMesh
    {
        public ExactMesh(IEnumerable<double> vertices, IEnumerable<int> faces, IEnumerable<int> colours = null)
        {
            Vertices = vertices?.ToArray() ?? new double[0];
            Faces = faces?.ToArray() ?? new int[0];
            Colours = colours?.ToArray() ?? new int[0];
        }

        public double[] Vertices { get; }

        public int[] Faces { get; }

        /// <summary>
        /// One colour a face: the position of the input mesh the face came from.
        /// </summary>
        public int[] Colours { get; }
    }
}
