/*
 * Gives managed code the native RBMeshRock held through a holder block. Explicit disposal goes to
 * OnDispose and the finalizer path to OnFinalize. Callers go through op_MemberSelection on each
 * access instead of keeping the returned pointer.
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
    
    /// <summary>Managed handle to a native RF3PathTracing::RB::RBMeshRock.</summary>
    public sealed partial class RBMeshRockHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The first 8 bytes of the holder store the rock object's address.
        /// </summary>
        private unsafe std.RBMeshRockHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RF3PathTracing.RB.RBMeshRock* op_MemberSelection() {
            RF3PathTracing.RB.RBMeshRock* ret = ((RF3PathTracing.RB.RBMeshRock*)*((long*)pPtr));
            // Holds the handle reachable until the read completes, so a finalizer cannot free the
            // holder while it is being read.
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
