/*
 * Gives managed code the native RBRockPathInput held through a holder block. Explicit disposal
 * goes to OnDispose, and the finalizer path goes to OnFinalize. The pointer is read afresh on each
 * op_MemberSelection call, so callers should not store it beyond the handle's lifetime.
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
    
    /// <summary>Managed handle to a native RF3PathTracing::RB::RBRockPathInput.</summary>
    public sealed partial class RBRockPathInputHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The first 8 bytes of the holder store the input object's address.
        /// </summary>
        private unsafe std.RBRockPathInputHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RF3PathTracing.RB.RBRockPathInput* op_MemberSelection() {
            RF3PathTracing.RB.RBRockPathInput* ret = ((RF3PathTracing.RB.RBRockPathInput*)*((long*)pPtr));
            // Keeps the handle reachable across the read, so finalization cannot release the
            // holder partway.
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
