#pragma warning disable 1591

namespace IGL_Interop
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Rebuilds a mesh as a watertight surface by marching cubes. Process must succeed before the
    /// counts and the mesh are read; GetMesh fills arrays the caller sizes from the counts.
    /// </summary>
    public class MarchingCubeInterop
    {
        private readonly global::IGL_Backend.MarchingCube m_MarchingCube = new global::IGL_Backend.MarchingCube();
        
        /// <summary>
        /// Three vertex indices a triangle, vertex coordinates x, y and z each.
        /// </summary>
        public virtual void SetMesh(global::System.Collections.Generic.IList<int> triangles, global::System.Collections.Generic.IList<double> vertices)
        {
            this.m_MarchingCube.SetMesh(triangles, vertices);
        }
        
        /// <summary>
        /// Runs the reconstruction on a grid of partition cells along each axis.
        /// </summary>
        public virtual bool Process(int partition)
        {
            return this.m_MarchingCube.Process(partition);
        }
        
        public virtual int NumTriangles()
        {
            return this.m_MarchingCube.NumTriangles();
        }
        
        public virtual int NumVertices()
        {
            return this.m_MarchingCube.NumVertices();
        }
        
        /// <summary>
        /// Three indices a triangle, three coordinates a vertex.
        /// </summary>
        public virtual void GetMesh(int[] triangles, double[] vertices)
        {
            this.m_MarchingCube.GetMesh(triangles, vertices);
        }
    }
}
#pragma warning restore 1591
