/*
 * Gives managed code the native MaterialParameters held through a holder block. Explicit disposal
 * goes to OnDispose, and the finalizer path goes to OnFinalize. Callers dereference
 * op_MemberSelection each time they touch a field, so no stale pointer is kept.
 */
namespace stdWrappers
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Runtime.ConstrainedExecution;
    
    /// <summary>Managed handle to a native RF3PathTracing::MaterialParameters.</summary>
    public sealed partial class MaterialParametersHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The holder's first 8 bytes store the parameters object's address.
        /// </summary>
        private unsafe std.MaterialParametersHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RF3PathTracing.MaterialParameters* op_MemberSelection() {
            RF3PathTracing.MaterialParameters* ret = ((RF3PathTracing.MaterialParameters*)*((long*)pPtr));
            // Holds the handle reachable until the address has been read, so finalization cannot
            // release the holder midway.
            GC.KeepAlive(this);
            return ret;
        }
        #endregion
        
        [HandleProcessCorruptedStateExceptions()]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            
            if (disposing) {
                OnDispose();
            }
            else {
                OnFinalize();
            }
        }
        
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
