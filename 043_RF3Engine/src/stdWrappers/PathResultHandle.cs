/*
 * Gives managed code the native PathResult held through a holder block. Explicit disposal goes to
 * OnDispose and the finalizer path to OnFinalize. The pointer is fetched again on each call to
 * op_MemberSelection.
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
    
    /// <summary>Managed handle to a native RF3Engine::PathResult.</summary>
    public sealed partial class PathResultHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The holder's first 8 bytes store the result's address.
        /// </summary>
        private unsafe std.PathResultHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe PathResult* op_MemberSelection() {
            PathResult* ret = ((PathResult*)*((long*)pPtr));
            // Keeps the handle reachable until the address is read, so finalization cannot release
            // the holder in between.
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
