/*
 * Gives managed code the native RBPathResult held through a holder block. Disposal goes to
 * OnDispose when explicit and to OnFinalize on the finalizer path. RBPathResultWrapper passes
 * op_MemberSelection's result straight into its Module1 calls.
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
    
    /// <summary>Managed handle to a native RF3Engine::RBPathResult.</summary>
    public sealed partial class RBPathResultHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The holder's first 8 bytes store the result's address.
        /// </summary>
        private unsafe std.RBPathResultHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe RBPathResult* op_MemberSelection() {
            RBPathResult* ret = ((RBPathResult*)*((long*)pPtr));
            // Keeps the handle reachable until the address is read, so finalization cannot release
            // the holder first.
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
