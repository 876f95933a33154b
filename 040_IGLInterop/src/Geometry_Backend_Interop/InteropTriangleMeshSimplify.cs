#pragma warning disable 1591

namespace Geometry_Backend_Interop
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Decimates a triangle mesh to about a target number of triangles. A failed simplification
    /// throws, so callers run it inside a try block.
    /// </summary>
    public class InteropTriangleMeshSimplify
    {
        /// <summary>
        /// Which edges are collapsed first: by the error they cause (Accurate) or as they come
        /// (Greedy, faster).
        /// </summary>
        public enum Scheme
        {
            Accurate,
            Greedy
        }
        
        private readonly global::Geometry_Backend.TriangleMeshSimplify m_Simplify;
        
        /// <summary>
        /// Vertex coordinates x, y and z each, three vertex indices a triangle.
        /// </summary>
        public InteropTriangleMeshSimplify(global::System.Collections.Generic.IList<double> vertices, global::System.Collections.Generic.IList<int> triangles)
        {
            this.m_Simplify = new global::Geometry_Backend.TriangleMeshSimplify(vertices, triangles);
        }
        
        /// <summary>
        /// Writes the simplified mesh into newVertices and newTriangles, in the same layout as the
        /// input.
        /// </summary>
        public virtual void simplify(global::Geometry_Backend_Interop.InteropTriangleMeshSimplify.Scheme scheme, double targetTriangleCount, global::System.Collections.Generic.List<double> newVertices, global::System.Collections.Generic.List<int> newTriangles)
        {
            this.m_Simplify.Simplify((int)scheme, targetTriangleCount, newVertices, newTriangles);
        }
    }
}
#pragma warning restore 1591
