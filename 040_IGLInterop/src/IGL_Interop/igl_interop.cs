/*
 * Wraps native mesh-processing objects in disposable managed classes. Each wrapper holds a raw
 * pointer to its native object and creates it in the constructor: it gets a fixed-size block from
 * Module1.@new, passes that block to a Module1 routine, and stores the result. Dispose frees the
 * object and nulls the pointer. Public methods forward managed lists and arrays to IGL_Backend or
 * Module1 calls, and most of them check the pointer first, so they do nothing once it is null.
 * QueryDataInterop packs query points into a native buffer, which
 * InteropFastWindingNumber.setQueries passes to its own native object.
 */
#pragma warning disable 1591

namespace IGL_Interop
{
    using System;
    using System.Security;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    
    /// <summary>
    /// Holds the pointer returned by IGL_Backend.QueryData.Create together with the number of
    /// points that buffer describes.
    /// </summary>
    public class QueryDataInterop : System.IDisposable
    {
        /// <summary>
        /// Public so InteropFastWindingNumber.setQueries can read it and pass it on to Module1.adt.
        /// </summary>
        public unsafe global::IGL_Backend.QueryData * QueryData;
        
        public int NumQueries;
        
        /// <summary>
        /// Packs the query points, x, y and z each, into the native query buffer; NumQueries is
        /// the number of points.
        /// </summary>
        public unsafe QueryDataInterop(global::System.Collections.Generic.IList<double> points)
        {
            this.QueryData = global::IGL_Backend.QueryData.Create(points);
            // Integer division: 12 values give 4 points and 10 values give 3, so values left over
            // at the end that don't make a full point are not counted.
            this.NumQueries = points.Count / 3;
        }
        
        private unsafe void DestroyNative()
        {
            if ((this.QueryData == null))
            {
                this.QueryData = null;
            }
        }
        
        /// <summary>
        /// Only the disposing path does any work; a call with false leaves everything as it is.
        /// </summary>
        protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyNative();
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// Holds one native FastWindingNumber object. Callers give it a mesh and query points, run the
    /// calculation, and read back one result for each query point.
    /// </summary>
    public class InteropFastWindingNumber : System.IDisposable
    {
        
        private unsafe global::IGL_Backend.FastWindingNumber * m_IglFastWindingNumber;
        
        public unsafe InteropFastWindingNumber()
        {
            // Starts null and is assigned only after the native call below has returned.
            this.m_IglFastWindingNumber = null;
            // The same size value, 16, is passed to Module1.delete wherever this block is freed,
            // both here on failure and in DestroyNative.
            global::IGL_Backend.FastWindingNumber * allocated = (global::IGL_Backend.FastWindingNumber *)global::Module1.@new(16ul);
            bool constructed = false;
            global::IGL_Backend.FastWindingNumber * created;
            try
            {
                // A null block is never passed to Module1.adq; created just becomes null, so the
                // wrapper ends up with no native object and its guarded methods do nothing.
                created = (allocated != null) ? global::Module1.adq(allocated) : null;
                constructed = true;
            }
            finally
            {
                // Reached with constructed still false only when Module1.adq threw. The block is
                // freed here before the exception leaves the constructor, so it isn't leaked.
                if (!constructed)
                {
                    global::Module1.delete((void *)allocated, 16ul);
                }
            }
            this.m_IglFastWindingNumber = created;
        }
        
        /// <summary>
        /// Runs Module1.adr on the object, frees its block with the matching size, and then nulls
        /// the field, so a second Dispose finds null and does nothing.
        /// </summary>
        private unsafe void DestroyNative()
        {
            global::IGL_Backend.FastWindingNumber * native = this.m_IglFastWindingNumber;
            if ((native != null))
            {
                global::Module1.adr(native);
                global::Module1.delete((void *)native, 16ul);
                this.m_IglFastWindingNumber = null;
            }
        }
        
        /// <summary>
        /// Hands the mesh to the native side: vertex coordinates x, y and z each, three vertex
        /// indices a triangle.
        /// </summary>
        public virtual unsafe void setMesh(global::System.Collections.Generic.IList<double> vertices, global::System.Collections.Generic.IList<int> triangles)
        {
            global::IGL_Backend.FastWindingNumber * native = this.m_IglFastWindingNumber;
            if ((native != null))
            {
                global::IGL_Backend.FastWindingNumber.SetMesh(native, vertices, triangles);
            }
        }
        
        /// <summary>
        /// A null qdi or a disposed wrapper is skipped without error. Otherwise the QueryData
        /// pointer held by qdi is handed to Module1.adt.
        /// </summary>
        public virtual unsafe void setQueries(global::IGL_Interop.QueryDataInterop qdi)
        {
            if ((qdi != null))
            {
                global::IGL_Backend.FastWindingNumber * native = this.m_IglFastWindingNumber;
                if ((native != null))
                {
                    global::Module1.adt(native, qdi.QueryData);
                }
            }
        }
        
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool calculateWindingNumber()
        {
            global::IGL_Backend.FastWindingNumber * native = this.m_IglFastWindingNumber;
            // Short-circuits: with no native object the result is false and Module1.adu is never
            // called; otherwise its result is returned.
            return (native != null) && global::Module1.adu(native);
        }
        
        /// <summary>
        /// Copies the winding numbers of the last calculation, one a query point, into the array.
        /// </summary>
        public virtual unsafe void getWindingNumbers(double[] windingNumbers)
        {
            global::IGL_Backend.FastWindingNumber * native = this.m_IglFastWindingNumber;
            if ((native != null))
            {
                // The array is passed on as given; its length is not checked on this side.
                global::IGL_Backend.FastWindingNumber.GetWindingNumbers(native, windingNumbers);
            }
        }
        
        /// <summary>
        /// As in QueryDataInterop, the native object is released only when disposing is true.
        /// </summary>
        protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyNative();
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// Follows the same lifecycle as InteropFastWindingNumber around a native LaplacianSmoothing
    /// object, created with size 8 and freed with that same size.
    /// </summary>
    public class LaplacianSmoothingInterop : System.IDisposable
    {
        
        private unsafe global::IGL_Backend.LaplacianSmoothing * m_LaplacianSmoothing;
        
        public unsafe LaplacianSmoothingInterop()
        {
            this.m_LaplacianSmoothing = null;
            global::IGL_Backend.LaplacianSmoothing * allocated = (global::IGL_Backend.LaplacianSmoothing *)global::Module1.@new(8ul);
            bool constructed = false;
            global::IGL_Backend.LaplacianSmoothing * created;
            try
            {
                // If Module1.adx throws, the finally block below frees the allocated block and the
                // exception propagates.
                created = (allocated != null) ? global::Module1.adx(allocated) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    global::Module1.delete((void *)allocated, 8ul);
                }
            }
            this.m_LaplacianSmoothing = created;
        }
        
        /// <summary>
        /// Runs Module1.ady, frees the block with size 8, then nulls the field, so repeated Dispose
        /// calls are harmless.
        /// </summary>
        private unsafe void DestroyNative()
        {
            global::IGL_Backend.LaplacianSmoothing * native = this.m_LaplacianSmoothing;
            if ((native != null))
            {
                global::Module1.ady(native);
                global::Module1.delete((void *)native, 8ul);
                this.m_LaplacianSmoothing = null;
            }
        }
        
        /// <summary>
        /// Hands the mesh to the native side: vertex coordinates x, y and z each, three vertex
        /// indices a triangle.
        /// </summary>
        public virtual unsafe void SetMesh(global::System.Collections.Generic.IList<double> vertices, global::System.Collections.Generic.IList<int> triangles)
        {
            global::IGL_Backend.LaplacianSmoothing * native = this.m_LaplacianSmoothing;
            if ((native != null))
            {
                global::IGL_Backend.LaplacianSmoothing.SetMesh(native, vertices, triangles);
            }
        }
        
        /// <summary>
        /// Copies the (smoothed) vertex coordinates, x, y and z each, into the array.
        /// </summary>
        public virtual unsafe void GetVerts(double[] vertices)
        {
            global::IGL_Backend.LaplacianSmoothing * native = this.m_LaplacianSmoothing;
            if ((native != null))
            {
                // Like getWindingNumbers, the array length is not checked here.
                global::IGL_Backend.LaplacianSmoothing.GetVerts(native, vertices);
            }
        }
        
        /// <summary>
        /// Forwards to Module1.aeb and does nothing after disposal.
        /// </summary>
        public virtual unsafe void Reset()
        {
            global::IGL_Backend.LaplacianSmoothing * native = this.m_LaplacianSmoothing;
            if ((native != null))
            {
                global::Module1.aeb(native);
            }
        }
        
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool Smooth(double rate, int iterations)
        {
            global::IGL_Backend.LaplacianSmoothing * native = this.m_LaplacianSmoothing;
            // Returns false when disposed; otherwise rate and iterations go unchanged to
            // Module1.aec, and its result is returned.
            return (native != null) && global::Module1.aec(native, rate, iterations);
        }
        
        protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyNative();
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
    }
    
    public partial class InteropWindingNumber : System.IDisposable
    {
        
        /// <summary>
        /// Each constructor assigns this with the same allocate-then-call pattern using size 80.
        /// The constructors differ only in what they load afterwards.
        /// </summary>
        private unsafe global::IGL_Backend.WindingNumber * m_IglWindingNumber;
        
        /// <summary>
        /// Creates the native object first, then loads the mesh and then the queries. Both calls
        /// come after the field is assigned, so they see the new object.
        /// </summary>
        public unsafe InteropWindingNumber(global::System.Collections.Generic.IList<double> vertices, global::System.Collections.Generic.IList<int> triangles, global::System.Collections.Generic.IList<double> queries)
        {
            global::IGL_Backend.WindingNumber * allocated = (global::IGL_Backend.WindingNumber *)global::Module1.@new(80ul);
            bool constructed = false;
            global::IGL_Backend.WindingNumber * created;
            try
            {
                created = (allocated != null) ? global::Module1.aei(allocated) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    global::Module1.delete((void *)allocated, 80ul);
                }
            }
            this.m_IglWindingNumber = created;
            this.setMesh(vertices, triangles);
            this.setQueries(queries);
        }
        
        /// <summary>
        /// Same as the constructor above, except that no queries are loaded.
        /// </summary>
        public unsafe InteropWindingNumber(global::System.Collections.Generic.IList<double> vertices, global::System.Collections.Generic.IList<int> triangles)
        {
            global::IGL_Backend.WindingNumber * allocated = (global::IGL_Backend.WindingNumber *)global::Module1.@new(80ul);
            bool constructed = false;
            global::IGL_Backend.WindingNumber * created;
            try
            {
                created = (allocated != null) ? global::Module1.aei(allocated) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    global::Module1.delete((void *)allocated, 80ul);
                }
            }
            this.m_IglWindingNumber = created;
            this.setMesh(vertices, triangles);
        }
        
        /// <summary>
        /// Creates the native object only; the mesh and queries are left to later calls.
        /// </summary>
        public unsafe InteropWindingNumber()
        {
            global::IGL_Backend.WindingNumber * allocated = (global::IGL_Backend.WindingNumber *)global::Module1.@new(80ul);
            bool constructed = false;
            global::IGL_Backend.WindingNumber * created;
            try
            {
                created = (allocated != null) ? global::Module1.aei(allocated) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    global::Module1.delete((void *)allocated, 80ul);
                }
            }
            this.m_IglWindingNumber = created;
        }
        
        public virtual unsafe void clear()
        {
            // Passes the stored pointer straight to Module1.aej.
            global::Module1.aej(this.m_IglWindingNumber);
        }
        
        protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Teardown here goes through akp rather than through a DestroyNative method as in
                // the other wrappers.
                this.akp();
            }
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
    }
}
#pragma warning restore 1591
