using System.Collections.Generic;
using System.Linq;

namespace BoolIGL_Interop
{
    /// <summary>
    /// A triangle mesh for the native boolean module: vertex coordinates x, y and z each and three
    /// vertex indices a face. A mesh that comes back from the module also carries a colour a face.
    /// </summary>
    public class ExactMesh
    {
        /// <summary>
        /// Takes the first nvertices coordinates and the first nfaces indices.
        /// </summary>
        public ExactMesh(double[] vertices, int nvertices, int[] faces, int nfaces)
        {
            Native = new IGL_Backend.ExactMesh(vertices?.Take(nvertices), faces?.Take(nfaces));
        }

        internal ExactMesh(IGL_Backend.ExactMesh native)
        {
            Native = native;
        }

        internal IGL_Backend.ExactMesh Native { get; }

        /// <summary>
        /// Replaces the list's content with the face indices, three a face.
        /// </summary>
        public void GetFaces(List<int> faces)
        {
            faces?.Clear();
            faces?.AddRange(Native?.Faces ?? new int[0]);
        }

        /// <summary>
        /// Replaces the list's content with the vertex coordinates, three a vertex.
        /// </summary>
        public void GetVertices(List<double> vertices)
        {
            vertices?.Clear();
            vertices?.AddRange(Native?.Vertices ?? new double[0]);
        }

        /// <summary>
        /// Replaces the list's content with the face colours, one a face.
        /// </summary>
        public void GetColours(List<int> colours)
        {
            colours?.Clear();
            colours?.AddRange(Native?.Colours ?? new int[0]);
        }
    }
}
