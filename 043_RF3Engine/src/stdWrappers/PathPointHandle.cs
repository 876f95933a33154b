/*
 * Gives managed code the native PathPoint held through a holder block. Explicit disposal goes to
 * OnDispose and the finalizer path to OnFinalize. PathPointWrapper reads each field through
 * op_MemberSelection rather than caching the pointer.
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
    
    /// <summary>Managed handle to a native PathPoint.</summary>
    public sealed partial class PathPointHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The first 8 bytes of the holder store the point's address.
        /// </summary>
        private unsafe std.PathPointHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe PathPoint* op_MemberSelection() {
            PathPoint* ret = ((PathPoint*)*((long*)pPtr));
            // Prevents collection of the handle until the read finishes, so the holder cannot be
            // released during it.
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
