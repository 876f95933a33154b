#pragma warning disable 1591

namespace IGL_Interop
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Closest points, closest triangles and signed distances of query points to a mesh. Each
    /// Compute call must succeed before its results are read with the Get methods into arrays the
    /// caller sizes.
    /// </summary>
    public class ClosestPointsInterop
    {
        private readonly global::IGL_Backend.ClosestPoints m_ClosestPoints = new global::IGL_Backend.ClosestPoints();
        
        /// <summary>
        /// Vertex coordinates x, y and z each, three vertex indices a triangle.
        /// </summary>
        public virtual void SetMesh(global::System.Collections.Generic.IList<double> vertices, global::System.Collections.Generic.IList<int> triangles)
        {
            this.m_ClosestPoints.SetMesh(vertices, triangles);
        }
        
        /// <summary>
        /// Signed distances of the query points (x, y and z each) to the mesh, positive away from
        /// the outward side of its faces.
        /// </summary>
        public virtual bool ComputeSignedDistance(global::System.Collections.Generic.IList<double> queries)
        {
            return this.m_ClosestPoints.ComputeSignedDistance(queries);
        }
        
        /// <summary>
        /// The mesh point and triangle closest to each query point (x, y and z each).
        /// </summary>
        public virtual bool ComputeClosestPoints(global::System.Collections.Generic.IList<double> queries)
        {
            return this.m_ClosestPoints.ComputeClosestPoints(queries);
        }
        
        /// <summary>
        /// One distance a query point.
        /// </summary>
        public virtual void GetSignedDistance(double[] distances)
        {
            this.m_ClosestPoints.GetSignedDistance(distances);
        }
        
        /// <summary>
        /// Three coordinates a query point.
        /// </summary>
        public virtual void GetClosestPoints(double[] points)
        {
            this.m_ClosestPoints.GetClosestPoints(points);
        }
        
        /// <summary>
        /// One triangle index a query point.
        /// </summary>
        public virtual void GetTriangleIndex(int[] triangles)
        {
            this.m_ClosestPoints.GetTriangleIndex(triangles);
        }
    }
}
#pragma warning restore 1591
