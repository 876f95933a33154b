// Stand-in for GeodesicSearchInterop.GeodesicMesh (native geodesic search wrapper, not in this
// source): the native search is not here, so a search finds no path.
using System;
using System.Collections.Generic;

namespace GeodesicSearchInterop
{
    public class GeodesicMesh
    {
        /// <summary>
        /// The mesh as flat x, y, z triples and flat triangle vertex indices.
        /// </summary>
        public GeodesicMesh(double[] vertices, int[] triangles)
        {
            Vertices = vertices;
            Triangles = triangles;
        }

        public double[] Vertices { get; }

        public int[] Triangles { get; }

        /// <summary>
        /// Hands the mesh to the native search. Stand-in: nothing to prepare.
        /// </summary>
        public void setMesh()
        {
        }

        /// <summary>
        /// Searches the geodesic path between two mesh vertices. Stand-in: no search runs.
        /// </summary>
        public void runGeodesic(uint vertex0, uint vertex1)
        {
        }

        /// <summary>
        /// Appends the last path found, as flat x, y, z triples, and for each path point the mesh
        /// edge it lies on with the triangles touching it. Stand-in: no path, so nothing is added.
        /// </summary>
        public void copyOutput(List<double> path, List<Tuple<Tuple<int, int>, List<int>>> neighbours)
        {
        }
    }
}
