/*
 * Gives managed code the native RF3SlopeMaterial held through a holder block. Explicit disposal
 * goes to OnDispose and the finalizer path to OnFinalize. Each access fetches the pointer again
 * through op_MemberSelection.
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
    
    /// <summary>Managed handle to a native RF3SlopeMaterial.</summary>
    public sealed partial class SlopeMaterialHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The holder's first 8 bytes store the material's address.
        /// </summary>
        private unsafe std.SlopeMaterialHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RF3SlopeMaterial* op_MemberSelection() {
            RF3SlopeMaterial* ret = ((RF3SlopeMaterial*)*((long*)pPtr));
            // Keeps the handle reachable until the address is read, so finalization cannot release
            // the holder midway.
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
