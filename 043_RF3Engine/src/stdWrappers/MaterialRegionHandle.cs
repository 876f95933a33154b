/*
 * Gives managed code the native RF3MaterialRegion held through a holder block. Explicit disposal
 * goes to OnDispose and the finalizer path to OnFinalize. Each field access fetches the pointer
 * afresh through op_MemberSelection.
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
    
    /// <summary>Managed handle to a native RF3MaterialRegion.</summary>
    public sealed partial class MaterialRegionHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The first 8 bytes of the holder store the region's address.
        /// </summary>
        private unsafe std.MaterialRegionHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RF3MaterialRegion* op_MemberSelection() {
            RF3MaterialRegion* ret = ((RF3MaterialRegion*)*((long*)pPtr));
            // Keeps the handle reachable until the read is done, so a finalizer cannot release the
            // holder first.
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
