// Stand-in for LaplacianSmoothing, the native Laplacian smoothing of the IGL backend (native
// library, not to be had): it keeps the vertices of the mesh it is given and smooths nothing; a
// smoothing reports failure and the vertices read back are those given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace IGL_Backend
{
    public struct LaplacianSmoothing
    {
        /// <summary>
        /// A handle of the vertex coordinates (x, y, z each) held, or zero when none are.
        /// </summary>
        private IntPtr _vertices;

        public static unsafe LaplacianSmoothing* Construct(LaplacianSmoothing* self)
        {
            self->_vertices = IntPtr.Zero;
            return self;
        }

        public static unsafe void Destruct(LaplacianSmoothing* self)
        {
            Reset(self);
        }

        /// <summary>
        /// Forgets the mesh.
        /// </summary>
        public static unsafe void Reset(LaplacianSmoothing* self)
        {
            if (self->_vertices != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(self->_vertices).Free();
                self->_vertices = IntPtr.Zero;
            }
        }

        public static unsafe void SetMesh(LaplacianSmoothing* self, IList<double> vertices, IList<int> triangles)
        {
            Reset(self);
            if (vertices != null)
                self->_vertices = GCHandle.ToIntPtr(GCHandle.Alloc(vertices.ToArray()));
        }

        /// <summary>
        /// Would move each vertex towards the mean of its neighbours; not available, so the
        /// vertices stay as they are and the result is false.
        /// </summary>
        public static unsafe bool Smooth(LaplacianSmoothing* self, double rate, int iterations)
        {
            return false;
        }

        /// <summary>
        /// Copies the vertex coordinates held into the array, as many as fit.
        /// </summary>
        public static unsafe void GetVerts(LaplacianSmoothing* self, double[] vertices)
        {
            if (self->_vertices == IntPtr.Zero || vertices == null)
                return;
            var held = (double[])GCHandle.FromIntPtr(self->_vertices).Target;
            Array.Copy(held, vertices, Math.Min(held.Length, vertices.Length));
        }
    }
}
