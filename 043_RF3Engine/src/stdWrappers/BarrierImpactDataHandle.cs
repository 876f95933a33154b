/*
 * Gives managed code the native BarrierImpactData held through a holder block. Explicit disposal
 * goes to OnDispose and the finalizer path to OnFinalize. Wrappers call op_MemberSelection on
 * every field access rather than keeping the pointer.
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
    
    /// <summary>Managed handle to a native BarrierImpactData.</summary>
    public sealed partial class BarrierImpactDataHandle : System.IDisposable
    {
        #region private fields
        /// <summary>
        /// The holder's first 8 bytes store the native object's address.
        /// </summary>
        private unsafe std.BarrierImpactDataHolder* pPtr = null;
        #endregion
        
        #region public properties
        [System.Runtime.CompilerServices.SpecialName]
        public unsafe BarrierImpactData* op_MemberSelection() {
            BarrierImpactData* ret = ((BarrierImpactData*)*((long*)pPtr));
            // Keeps the handle reachable until the address is read, so finalization cannot release
            // the holder partway through.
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
