/*
 * Gives managed code the native InterpolatedPath reached through a SampleUnit holder. Disposal
 * goes to OnDispose when explicit and to OnFinalize on the finalizer path. Callers fetch the
 * pointer again on each access.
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
    
    /// <summary>Managed handle to a native RF3Engine::InterpolatedPath.</summary>
    public sealed partial class InterpolatedPathHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The holder's first 8 bytes hold the address of the path object.
        /// </summary>
        private unsafe std.SampleUnit* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe InterpolatedPath* op_MemberSelection() {
            InterpolatedPath* ret = ((InterpolatedPath*)*((long*)pPtr));
            // Prevents the handle from being collected, and its holder released, before the read
            // completes.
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
