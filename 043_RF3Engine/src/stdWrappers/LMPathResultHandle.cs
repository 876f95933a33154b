/*
 * Gives managed code the native LMPathResult held through a holder block. Disposal goes to
 * OnDispose when explicit and to OnFinalize otherwise. Each access goes through op_MemberSelection
 * instead of a stored pointer.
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
    
    /// <summary>Managed handle to a native LMPathResult.</summary>
    public sealed partial class LMPathResultHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The first 8 bytes of the holder store the result's address.
        /// </summary>
        private unsafe std.LMPathResultHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe LMPathResult* op_MemberSelection() {
            LMPathResult* ret = ((LMPathResult*)*((long*)pPtr));
            // Keeps the handle alive across the read, so finalization cannot free the holder
            // first.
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
