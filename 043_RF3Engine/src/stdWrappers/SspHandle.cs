/*
 * Gives managed code the native SSP held through a holder block. Explicit disposal goes to
 * OnDispose and the finalizer path to OnFinalize. Callers reach the object through
 * op_MemberSelection on each use.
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
    
    /// <summary>Managed handle to a native SSP.</summary>
    public sealed partial class SspHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The first 8 bytes of the holder store the object's address.
        /// </summary>
        private unsafe std.SspHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe SSP* op_MemberSelection() {
            SSP* ret = ((SSP*)*((long*)pPtr));
            // Holds the handle reachable until the read is done, so the holder cannot be released
            // during it.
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
