#pragma warning disable 1591

namespace Geometry_Backend_Interop
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Fills holes of a triangle mesh.
    /// </summary>
    public class InteropTriangleMeshFillHoles
    {
        private readonly global::Geometry_Backend.TriangleMeshFillHoles m_FillHoles;
        
        /// <summary>
        /// Vertex coordinates x, y and z each, three vertex indices a triangle.
        /// </summary>
        public InteropTriangleMeshFillHoles(global::System.Collections.Generic.IList<double> vertices, global::System.Collections.Generic.IList<int> triangles)
        {
            this.m_FillHoles = new global::Geometry_Backend.TriangleMeshFillHoles(vertices, triangles);
        }
        
        /// <summary>
        /// Fills the hole whose boundary holds the edge from (x0, y0, z0) to (x1, y1, z1), with
        /// fairing of the patch if asked to the given parametric continuity, and writes the whole
        /// mesh with the hole filled into newVertices and newTriangles; false when it could not.
        /// </summary>
        public virtual bool fillHoleAtEdge(bool doFairing, int parametricContinuity, double x0, double y0, double z0, double x1, double y1, double z1, global::System.Collections.Generic.List<double> newVertices, global::System.Collections.Generic.List<int> newTriangles)
        {
            return this.m_FillHoles.FillHoleAtEdge(doFairing, parametricContinuity, x0, y0, z0, x1, y1, z1, newVertices, newTriangles);
        }
    }
}
#pragma warning restore 1591
