// Stand-in for GeodesicSearchInterop.MeshParameterizer (native surface parameterization wrapper,
// not in this source): the native flattening is not here, so no parameterization is produced.
using System;
using System.Collections.Generic;

namespace GeodesicSearchInterop
{
    public class MeshParameterizer
    {
        /// <summary>
        /// The surface mesh as flat x, y, z triples and flat triangle vertex indices.
        /// </summary>
        public MeshParameterizer(double[] vertices, int[] triangles)
        {
            Vertices = vertices;
            Triangles = triangles;
        }

        public double[] Vertices { get; }

        public int[] Triangles { get; }

        /// <summary>
        /// Would append the flat (u, v) pairs of the flattened mesh and, three per face, the
        /// (vertex index, uv index) pair of each face corner. Stand-in: nothing is added, which
        /// callers take as a failed parameterization.
        /// </summary>
        public void Parameterize(List<double> uvs, List<Tuple<int, int>> faces)
        {
        }
    }
}
