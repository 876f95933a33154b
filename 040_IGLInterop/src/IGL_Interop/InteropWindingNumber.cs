#pragma warning disable 1591

namespace IGL_Interop
{
    using System;
    using System.Collections.Generic;
    
    public partial class InteropWindingNumber
    {
        /// <summary>
        /// Hands the mesh to the native side: vertex coordinates x, y and z each, three vertex
        /// indices a triangle.
        /// </summary>
        public virtual unsafe void setMesh(global::System.Collections.Generic.IList<double> vertices, global::System.Collections.Generic.IList<int> triangles)
        {
            global::IGL_Backend.WindingNumber * native = this.m_IglWindingNumber;
            if ((native != null))
            {
                global::IGL_Backend.WindingNumber.SetMesh(native, vertices, triangles);
            }
        }
        
        /// <summary>
        /// Hands the query points, x, y and z each, to the native side.
        /// </summary>
        public virtual unsafe void setQueries(global::System.Collections.Generic.IList<double> queries)
        {
            global::IGL_Backend.WindingNumber * native = this.m_IglWindingNumber;
            if ((native != null))
            {
                global::IGL_Backend.WindingNumber.SetQueries(native, queries);
            }
        }
        
        /// <summary>
        /// Adds the winding number of the mesh at each query point to windingNumbers; false when
        /// they could not be calculated or the instance is disposed.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool calculateWindingNumber(global::System.Collections.Generic.IList<double> windingNumbers)
        {
            global::IGL_Backend.WindingNumber * native = this.m_IglWindingNumber;
            return (native != null) && global::IGL_Backend.WindingNumber.Calculate(native, windingNumbers);
        }
        
        /// <summary>
        /// Tears the native object down and frees its 80 bytes; the field is then cleared so a
        /// second Dispose does nothing.
        /// </summary>
        private unsafe void akp()
        {
            global::IGL_Backend.WindingNumber * native = this.m_IglWindingNumber;
            if ((native != null))
            {
                global::IGL_Backend.WindingNumber.Destruct(native);
                global::Module1.delete((void *)native, 80ul);
                this.m_IglWindingNumber = null;
            }
        }
    }
}
#pragma warning restore 1591
